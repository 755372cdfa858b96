/*
 * Builds the request that registers a cancellation event for an issued national NFS-e. The access
 * key and company document come from the note, and the reason text comes from the caller.
 */
using System;
using CalveRen.Nacional.Types.pedRegEvento;
using DataTransfer.DTO;

namespace CalveRen.Nacional.Service
{
    public class PedRegEventoBuilder
    {
        /// <summary>
        /// Event code for cancellation. It appears in the Id and matches the e101101 group filled
        /// below.
        /// </summary>
        private const string cancelamento = "101101";

        public TCPedRegEvt BuildEvento(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa)
        {
            // Fixed sequence number, so repeated calls for the same note produce the same Id.
            const string nPedRegEvento = "001";

            // Id is "PRE" + access key + "101101" + "001". dhEvento uses local time with its UTC
            // offset, in the form yyyy-MM-ddTHH:mm:sszzz.
            return new TCPedRegEvt
            {
                versao = "1.00",
                infPedReg = new TCInfPedReg
                {
                    Id = "PRE" + nota.ChaveDeAcesso + cancelamento + nPedRegEvento,
                    tpAmb = empresa.IsAmbienteDeProducaoNFSe ? "1" : "2",
                    verAplic = "CalveRen.NFSe",
                    dhEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    CNPJAutor = nota.CnpjDaEmpresaApenasNumeros,
                    chNFSe = nota.ChaveDeAcesso,
                    nPedRegEvento = nPedRegEvento,
                    e101101 = new TCE101101
                    {
                        xDesc = "Cancelamento de NFS-e",
                        cMotivo = "1",
                        xMotivo = justificativa
                    }
                }
            };
        }
    }
}
