/*
 * Sends a batch of RPS to a municipal NFS-e web service in one synchronous call and cancels issued
 * invoices through the same client. For a batch, each invoice is built, serialized with root Rps
 * and signed one by one. The signed strings are then spliced into the serialized envelope and sent
 * with a version header. The reply is written back onto the lote and its notas, or raised as an
 * exception. Cancellation builds the request, strips namespace declarations, signs it and sends
 * it, throwing when the reply is a message list.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.Security;
using Infra.Service;
using Infra.TypeExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WebserviceClients;

namespace CalveRen.BethaSistemas
{
    public class NFSeBethaSistemasService
    {
        /// <summary>
        /// One Serializer instance is shared by every static method and call.
        /// </summary>
        private static readonly Serializer serializer = new Serializer();
        /// <summary>
        /// Requires at least one nota, because the batch CNPJ and municipal registration come from
        /// Notas[0]; an empty list throws on that index. Changes lote and its notas in place.
        /// </summary>
        public static void EnviaLoteSincrono(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var envio = new nfse.EnviarLoteRpsSincronoEnvio
            {
                LoteRps = new nfse.tcLoteRps
                {
                    Id = $"lote{lote.NumeroDoLote}",
                    NumeroLote = lote.NumeroDoLote.ToString(),
                    CpfCnpj = new nfse.tcCpfCnpj
                    {
                        Item = lote.Notas[0].CnpjDaEmpresa.DesformataCnpjCpf(),
                        ItemElementName = nfse.ItemChoiceType.Cnpj
                    },
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    QuantidadeRps = lote.Notas.Count,
                    ListaRps = new nfse.tcDeclaracaoPrestacaoServico[lote.Notas.Count],
                    versao = "2.02"
                }
            };

            var rpss = new List<string>();

            var assinadorXML = new AssinadorDeXml();

            // Assinar as notas no lote
            foreach (var nota in lote.Notas)
            {
                var rps = new DeclaracaoPrestacaoServicoBuilder().BuildRps(empresa, nota, "4100400");

                var xmlNotaAntesDeAssinar = serializer.ToXmlString(rps, new System.Xml.Serialization.XmlRootAttribute("Rps"));

                // Each RPS is signed on its own against its Id and kept as a string, so a later
                // serialization cannot reshape the signed text.
                var xmlNotaDepoisDeAssinar = assinadorXML.SignXml(xmlNotaAntesDeAssinar, certificado, rps.InfDeclaracaoPrestacaoServico.Id);

                rpss.Add(xmlNotaDepoisDeAssinar);
            }

            var cabecalho = montaCabecalho();
            var dados = serializer.ToXmlString(envio);

            // ListaRps holds only nulls, so the envelope serializes it as an empty element. That
            // exact text is replaced by the signed RPS strings in lote order. If the element is
            // written in any other form, the replace matches nothing.
            dados = dados.Replace("<ListaRps />", "<ListaRps>" + rpss.ToSeparatedString("") + "</ListaRps>");

            var req = new WebserviceClients.NFSeAlmiranteTamandare.RecepcionarLoteRpsSincronoRequest
            {
                RecepcionarLoteRpsSincrono = new WebserviceClients.NFSeAlmiranteTamandare.RecepcionarLoteRpsSincrono
                {
                    nfseCabecMsg = cabecalho,
                    nfseDadosMsg = dados
                }
            };

            var response = Services.GetNFSeAlmiranteTamandare(certificado).RecepcionarLoteRpsSincrono(req.RecepcionarLoteRpsSincrono);

            var retorno = serializer.FromXmlString<nfse.EnviarLoteRpsSincronoResposta>(response.@return);

            // Protocol and reception date are stored before the reply type is checked, so they are
            // kept even when an error branch throws.
            lote.NumeroProtocolo = retorno.Protocolo;
            lote.DataRecebimento = retorno.DataRecebimento;

            // An Item of any type other than the three handled leaves Situacao unchanged and
            // returns without error.
            switch (retorno.Item)
            {
                case nfse.EnviarLoteRpsSincronoRespostaListaNfse nfes:
                    lote.Situacao = 4; //Sucesso

                    foreach (var comp in nfes.CompNfse)
                    {
                        var notaRetornada = comp.Nfse.InfNfse;

                        // Pairs each returned invoice with the note whose RPS number equals the
                        // returned number parsed to int. A returned invoice with no match is
                        // skipped, and duplicate RPS numbers take the first note.
                        var nota = lote.Notas.FirstOrDefault(n =>
                            n.NumeroDoRPS.Value == notaRetornada.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.ToInt());

                        if (nota != null)
                        {
                            nota.NumeroDaNota = notaRetornada.Numero.ToInt();
                            nota.DataDeEmissao = notaRetornada.DataEmissao;
                            nota.CodigoDeVerificacao = notaRetornada.CodigoVerificacao;
                            nota.LinkNFSe = notaRetornada.OutrasInformacoes;
                        }
                    }

                    break;
                case nfse.ListaMensagemRetorno msgs:
                    // Situacao is set before throwing, so the caller's lote shows the failure.
                    // Each message adds its code, text, correction and a blank line.
                    lote.Situacao = SituacaoLoteDeRPSVO.Erro;

                    var mensagens = new StringBuilder();

                    foreach (var msg in msgs.MensagemRetorno)
                    {
                        mensagens.AppendLine("Erro " + msg.Codigo + ": " + msg.Mensagem);
                        mensagens.AppendLine(msg.Correcao);
                        mensagens.AppendLine();
                    }

                    throw new Exception(mensagens.ToString());
                case nfse.ListaMensagemRetornoLote msgsLote:
                    lote.Situacao = SituacaoLoteDeRPSVO.Erro;

                    var mensagensLote = new StringBuilder();

                    foreach (var msg in msgsLote.MensagemRetorno)
                    {
                        // Batch-level messages carry the RPS number instead of a correction line.
                        mensagensLote.AppendLine("Erro Rps " + msg.IdentificacaoRps.Numero + " - " + msg.Codigo + ": " + msg.Mensagem);
                        mensagensLote.AppendLine();
                    }

                    throw new Exception(mensagensLote.ToString());
            }
        }
        /// <summary>
        /// Cancels one issued invoice identified by its number, the company CNPJ, its registration
        /// and the prestation municipality. It returns silently unless the reply is a message list.
        /// </summary>
        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var cancelamento = new nfse.CancelarNfseEnvio
            {
                Pedido = new nfse.tcPedidoCancelamento
                {
                    InfPedidoCancelamento = new nfse.tcInfPedidoCancelamento
                    {
                        Id = $"nota{nota.NumeroDaNota}",
                        IdentificacaoNfse = new nfse.tcIdentificacaoNfse
                        {
                            CpfCnpj = new nfse.tcCpfCnpj { Item = nota.CnpjDaEmpresa.DesformataCnpjCpf(), ItemElementName = nfse.ItemChoiceType.Cnpj },
                            CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                            InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                            Numero = nota.NumeroDaNota.ToString()
                        }
                    }
                }
            };

            var cabecalho = montaCabecalho();
            var dados = serializer.ToXmlString(cancelamento);

            // These declarations are removed before signing so that the signed text is the same
            // text that is sent.
            dados = dados.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
            dados = dados.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");

            var assinadorXML = new AssinadorDeXml();
            var dadosAssinados = assinadorXML.SignXmlPadraoBethaSistemas(dados, certificado, cancelamento.Pedido.InfPedidoCancelamento.Id, "Pedido");

            var req = new WebserviceClients.NFSeAlmiranteTamandare.CancelarNfseRequest
            {
                CancelarNfse = new WebserviceClients.NFSeAlmiranteTamandare.CancelarNfse
                {
                    nfseCabecMsg = cabecalho,
                    nfseDadosMsg = dadosAssinados
                }
            };

            var response = Services.GetNFSeAlmiranteTamandare(certificado).CancelarNfse(req.CancelarNfse);

            var retorno = serializer.FromXmlString<nfse.CancelarNfseResposta>(response.@return);

            if (retorno.Item is nfse.ListaMensagemRetorno)
            {
                // Only the first message is reported; any further messages are dropped.
                var mensagemRetorno = (retorno.Item as nfse.ListaMensagemRetorno).MensagemRetorno[0];

                throw new Exception(mensagemRetorno.Mensagem + "\n" + mensagemRetorno.Correcao);
            }
        }

        /// <summary>
        /// Builds the version header sent as nfseCabecMsg by both operations.
        /// </summary>
        private static string montaCabecalho()
        {
            var cabecalho = new nfse.cabecalho
            {
                versao = "2.02",
                versaoDados = "2.02"
            };

            var xml = serializer.ToXmlString(cabecalho);

            // Escaped and double-escaped angle brackets are turned back into raw characters, so
            // the header reaches the service as markup rather than text.
            return xml.Replace("&amp;lt;", "<").Replace("&lt;", "<")
                .Replace("&amp;gt;", ">").Replace("&gt;", ">"); //auto-replace da serialização;
        }
    }
}
