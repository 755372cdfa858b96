/*
 * Sends RPS batches to the Curitiba NFSe web service and reads the results back into the batch and
 * its notas. Every public method loads the company's digital certificate by its NFSe certificate
 * number, builds a request object and calls the service client obtained for that certificate.
 * Returned message lists become exceptions through montaMensagemDeErro, except in
 * ConsultaErrosDeLote, which returns them. EnviaLote must run first, since it stores the protocol
 * on the lote that the query methods send back. All state lives in the passed DTOs, which the
 * methods change in place.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.Security;
using System;
using System.Linq;
using System.Collections.Generic;
using WebserviceClients;
using WebserviceClients.NFSeCuritiba;

namespace CalveRen.Curitiba
{
    public class NFSeCuritibaService
    {
        /// <summary>
        /// Requires lote.Notas to hold at least one nota, since the prestador's CNPJ and inscrição
        /// municipal are read from the first one and an empty list throws at Notas[0].
        /// </summary>
        public static void EnviaLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var enviarLoteRps = new EnviarLoteRpsEnvio
            {
                LoteRps = new tcLoteRps
                {
                    Cnpj = lote.Notas[0].CnpjDaEmpresaApenasNumeros,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    ListaRps = new Rps[lote.Notas.Count],
                    NumeroLote = (ulong)lote.NumeroDoLote,
                    QuantidadeRps = lote.Notas.Count
                }
            };

            // The counter starts at -1 and is raised before each use, so the first nota lands in
            // slot 0 and the last in slot Count - 1 of the array sized above.
            int i = -1;
            foreach (var nota in lote.Notas)
            {
                i++;
                // The literal code goes to the builder, which compares it with each client's IBGE
                // municipality code to decide whether the client's inscrição municipal is sent.
                enviarLoteRps.LoteRps.ListaRps[i] = new RpsCuritibaBuilder().BuildRps(nota, "4106902");
            }

            var resposta = Services.GetNFSeCuritiba(certificado).RecepcionarLoteRps(enviarLoteRps);
            // Any non-null message list counts as a rejection; the exception then skips the
            // updates below, so the lote keeps its previous state.
            if (resposta.ListaMensagemRetorno != null)
            {
                throw new Exception(montaMensagemDeErro(resposta.ListaMensagemRetorno));
            }

            // These fields record acceptance, and NumeroProtocolo is what the later query, update
            // and error methods send back to the service.
            lote.NumeroProtocolo = resposta.Protocolo;
            lote.DataRecebimento = resposta.DataRecebimento;
            lote.Situacao = SituacaoLoteDeRPSVO.Armazenado;
        }

        /// <summary>
        /// Returns the situation code the service reports for the lote's protocol; it needs
        /// NumeroProtocolo from EnviaLote and at least one nota for the inscrição municipal.
        /// </summary>
        public static int ConsultaSituacaoDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var consultarSituacaoLoteRpsEnvio = new ConsultarSituacaoLoteRpsEnvio
            {
                Prestador = new tcIdentificacaoPrestador
                {
                    Cnpj = empresa.CnpjApenasNumeros,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros
                },
                Protocolo = lote.NumeroProtocolo
            };

            var resposta = Services.GetNFSeCuritiba(certificado).ConsultarSituacaoLoteRps(consultarSituacaoLoteRpsEnvio);
            // Errors are raised only when the list is non-null and holds at least one message.
            if (resposta.ListaMensagemRetorno != null && resposta.ListaMensagemRetorno.Length > 0)
            {
                throw new Exception(montaMensagemDeErro(resposta.ListaMensagemRetorno));
            }

            // Value throws InvalidOperationException when the response carries no situation.
            return resposta.Situacao.Value;
        }

        /// <summary>
        /// Copies the issued NFSe number, issue date and verification code onto the lote's notas,
        /// matching each returned NFSe to a nota by RPS number.
        /// </summary>
        public static void AtualizaNotasFiscaisDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var consultarLoteRpsEnvio = new ConsultarLoteRpsEnvio
            {
                Prestador = new tcIdentificacaoPrestador
                {
                    Cnpj = empresa.CnpjApenasNumeros,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros
                },
                Protocolo = lote.NumeroProtocolo
            };
            var resposta = Services.GetNFSeCuritiba(certificado).ConsultarLoteRps(consultarLoteRpsEnvio);

            if (resposta.ListaMensagemRetorno != null && resposta.ListaMensagemRetorno.Length > 0)
            {
                throw new Exception(montaMensagemDeErro(resposta.ListaMensagemRetorno));
            }

            // A response with no error messages but no NFSe list is also treated as a failure.
            if(resposta.ListaNfse.CompNfse == null)
            {
                throw new Exception("Sem resposta!");
            }

            foreach (var nfse in resposta.ListaNfse.CompNfse)
            {
                var infNfse = nfse.Nfse.InfNfse;

                // An NFSe whose RPS numero is 15 updates the first nota whose NumeroDoRPS is 15.
                // NFSe with no matching nota are skipped, and notas with no NFSe keep their
                // values.
                var nota = lote.Notas.Where(n => n.NumeroDoRPS.Value == (int)infNfse.IdentificacaoRps.Numero).FirstOrDefault();

                if (nota != null)
                {
                    nota.NumeroDaNota = (int)infNfse.Numero;
                    nota.DataDeEmissao = infNfse.DataEmissao;
                    nota.CodigoDeVerificacao = infNfse.CodigoVerificacao;
                }
            }
        }

        /// <summary>
        /// Sends the same lote query as AtualizaNotasFiscaisDeLote but returns the service's
        /// messages instead of throwing. The result is null, not an empty list, when there are
        /// none.
        /// </summary>
        public static List<MensagemDeRetornoNfeDTO> ConsultaErrosDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var consultarLoteRpsEnvio = new ConsultarLoteRpsEnvio
            {
                Prestador = new tcIdentificacaoPrestador
                {
                    Cnpj = empresa.CnpjApenasNumeros,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros
                },
                Protocolo = lote.NumeroProtocolo
            };

            var resposta = Services.GetNFSeCuritiba(certificado).ConsultarLoteRps(consultarLoteRpsEnvio);
            if (resposta.ListaMensagemRetorno == null || resposta.ListaMensagemRetorno.Length == 0)
            {
                return null;
            }

            var lista = new List<MensagemDeRetornoNfeDTO>();
            foreach (var item in resposta.ListaMensagemRetorno)
            {
                var msgRetorno = new MensagemDeRetornoNfeDTO
                {
                    Codigo = item.Codigo,
                    Mensagem = item.Mensagem,
                    Correcao = item.Correcao
                };

                lista.Add(msgRetorno);
            }

            return lista;
        }

        /// <summary>
        /// Cancels one issued NFSe, identified by the company's CNPJ and inscrição municipal, the
        /// municipality of service and NumeroDaNota, which AtualizaNotasFiscaisDeLote fills in.
        /// </summary>
        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            // Each nested level must be created before its child properties are assigned, or the
            // assignments below throw NullReferenceException.
            var cancelarNfseEnvio = new CancelarNfseEnvio();
            cancelarNfseEnvio.Pedido = new tcPedidoCancelamento();
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj = nota.CnpjDaEmpresaApenasNumeros;
            // Convert.ToInt32 yields 0 for a null string and throws FormatException for a
            // non-numeric one.
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = Convert.ToInt32(nota.CodigoDoIbgeDoMunicipioDePrestacao);
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros;
            cancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = (ulong)nota.NumeroDaNota;

            var resposta = Services.GetNFSeCuritiba(certificado).CancelarNfse(cancelarNfseEnvio);
            // The method returns nothing, so returning without an exception is the only sign that
            // the cancellation succeeded.
            if (resposta.ListaMensagemRetorno != null && resposta.ListaMensagemRetorno.Any())
            {
                throw new Exception(montaMensagemDeErro(resposta.ListaMensagemRetorno));
            }
        }

        /// <summary>
        /// Joins the service messages into one exception text, three lines per message: for Codigo
        /// A1, Mensagem m and Correcao c it adds "Erro A1: m", then "c", then an empty line.
        /// </summary>
        private static string montaMensagemDeErro(IEnumerable<MensagemRetorno> mensagensRetorno)
        {
            var mensagem = new System.Text.StringBuilder();

            foreach(var msg in mensagensRetorno)
            {
                mensagem.AppendLine("Erro " + msg.Codigo + ": " + msg.Mensagem);
                mensagem.AppendLine(msg.Correcao);
                mensagem.AppendLine();
            }

            return mensagem.ToString();
        }
    }
}
