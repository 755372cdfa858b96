/*
 * Builds NFSe RPS declarations from service invoice DTOs and drives the municipal NFSe webservice
 * client to send a batch, query its status, copy issued note data back into the batch, list batch
 * errors and cancel a single note. Each service method loads the company's certificate by its NFSe
 * certificate number, gets a client from it, and fills the same requester block: company document
 * as CNPJ, a municipal registration taken from a note, the webservice password and the fixed
 * homologation flag. Only EnviaLote and AtualizaNotasFiscaisDeLote write to the DTOs. EnviaLote
 * sets the protocol, receipt date and stored status on the batch. AtualizaNotasFiscaisDeLote fills
 * note number, date, access key and verification code, which CancelaNota later sends back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Infra;
using Infra.Security;
using Infra.TypeExtension;
using WebserviceClients;
using WebserviceClients.NFSeContenda;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Constants;
using Constants.VO;

namespace CalveRen.Elotech
{
    /// <summary>
    /// Maps one NotaFiscalDeServicosDTO and its company onto the webservice's declaration type;
    /// holds no state, so a new instance per note is harmless.
    /// </summary>
    public class DeclaracaoPrestacaoServicoElotechBuilder
    {
        /// <summary>
        /// Taxes are matched by exact name, and each absent tax falls back to 0 with its Specified
        /// flag false. Those flags follow the XmlSerializer pattern, so an element is only written
        /// when its flag is true.
        /// </summary>
        public tcDeclaracaoPrestacaoServico BuildDeclaracao(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string codigoIbgeDoMunicipio)
        {
            // FirstOrDefault means a duplicated tax name only contributes its first entry; later
            // entries with the same name are ignored here and also excluded from OutrasRetencoes.
            var impostoIss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var impostoPis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var impostoCofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var impostoIr = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var impostoCsll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var impostoInss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            // Every tax whose name is not in the known-names list is summed into OutrasRetencoes,
            // so an empty or fully known tax list gives 0.
            var outrosImpostos = nota.Impostos.Where(i => !Constants.Constants.NomeDeImposto.Nomes.Contains(i.NomeDoImposto));

            // Serie falls back to "99" when blank. ValorServicos is the gross total minus both
            // discounts, e.g. total 1000, conditional 50, unconditional 100 gives 850. IssRetido
            // is 1 when any ISS is retained and 2 otherwise, while ResponsavelRetencao uses 1 or 0
            // for the same test. MunicipioIncidencia carries the service municipality only for the
            // three Elotech natures listed and 0 for any other nature. Contato is omitted when the
            // client e-mail is null.
            var declaracao = new tcDeclaracaoPrestacaoServico();
            declaracao.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico()
            {
                Rps = new tcInfRps()
                {
                    IdentificacaoRps = new tcIdentificacaoRps() { Numero = nota.NumeroDoRPS.ToString(), Serie = string.IsNullOrWhiteSpace(nota.Serie) ? "99" : nota.Serie, Tipo = 1 },
                    DataEmissao = nota.DataDeEmissao,
                    Status = 1
                },
                Competencia = nota.DataDeEmissao,
                Servico = new tcDadosServico
                {
                    Valores = new tcValoresDeclaracaoServico
                    {
                        ValorServicos = nota.ValorTotalDosServicos - nota.ValorDescontoCondicionado - nota.ValorDescontoIncondicionado,
                        ValorDeducoes = nota.ValorDeducoes, ValorDeducoesSpecified = nota.ValorDeducoes > 0,
                        ValorPis = impostoPis?.ValorRetido ?? 0, ValorPisSpecified = (impostoPis?.ValorRetido ?? 0) > 0,
                        ValorCofins = impostoCofins?.ValorRetido ?? 0, ValorCofinsSpecified = (impostoCofins?.ValorRetido ?? 0) > 0,
                        ValorInss = impostoInss?.ValorRetido ?? 0, ValorInssSpecified = (impostoInss?.ValorRetido ?? 0) > 0,
                        ValorIr = impostoIr?.ValorRetido ?? 0, ValorIrSpecified = (impostoIr?.ValorRetido ?? 0) > 0,
                        ValorCsll = impostoCsll?.ValorRetido ?? 0, ValorCsllSpecified = (impostoCsll?.ValorRetido ?? 0) > 0,
                        OutrasRetencoes = outrosImpostos.Sum(i => i.ValorRetido),
                        ValTotTributos = nota.ValorFormacaoDePreco, 
                        ValorIss = impostoIss?.ValorDevido ?? 0,
                        Aliquota = impostoIss?.Aliquota ?? 0, AliquotaSpecified = impostoIss != null,
                        DescontoIncondicionado = nota.ValorDescontoIncondicionado, DescontoIncondicionadoSpecified = nota.ValorDescontoIncondicionado > 0,
                        DescontoCondicionado = nota.ValorDescontoCondicionado, DescontoCondicionadoSpecified = nota.ValorDescontoCondicionado > 0
                    },
                    IssRetido = (sbyte)((impostoIss?.ValorRetido ?? 0) > 0 ? 1 : 2),
                    ResponsavelRetencao = (sbyte)(((impostoIss?.ValorRetido ?? 0) > 0) ? 1 : 0),
                    Discriminacao = nota.DiscriminacaoDosServicos + nota.TextoCargaTributaria,
                    ExigibilidadeISS = (sbyte)nota.NaturezaTributacaoMunicipal,
                    CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                    MunicipioIncidencia = (nota.NaturezaTributacaoMunicipal == Constants.VO.NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo || nota.NaturezaTributacaoMunicipal == Constants.VO.NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo || nota.NaturezaTributacaoMunicipal == Constants.VO.NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo) ? nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt() : 0,
                    ListaItensServico = new tcItemServico[] {
                        new tcItemServico()
                        {
                            // A single item with quantity 1 represents the whole note: the unit
                            // value is the gross total, the net value subtracts both discounts,
                            // and the discount element appears only when their sum is positive (50
                            // + 100 gives ValorDesconto 150).
                            CodigoCnae = nota.CodigoCnae.ToInt(), 
                            ItemListaServico = nota.CodigoDoServicoISS.RemoveNonNumericChars(), 
                            Quantidade = 1, 
                            ValorUnitario = nota.ValorTotalDosServicos, 
                            Descricao = nota.DiscriminacaoDosServicos, 
                            Tributavel = 1, 
                            ValorLiquido = nota.ValorTotalDosServicos - nota.ValorDescontoCondicionado - nota.ValorDescontoIncondicionado, 
                            ValorDesconto = (nota.ValorDescontoCondicionado + nota.ValorDescontoIncondicionado), ValorDescontoSpecified = (nota.ValorDescontoCondicionado + nota.ValorDescontoIncondicionado) > 0
                        }
                    }
                },
                Prestador = new tcIdentificacaoPrestador
                {
                    CpfCnpj = new tcCpfCnpj() { Item = nota.CnpjDaEmpresa.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                },
                Tomador = new tcDadosTomador
                {
                    IdentificacaoTomador = new tcIdentificacaoTomador
                    {
                        CpfCnpj = new tcCpfCnpj { Item = nota.ClientePessoaJuridica ? nota.CnpjCpfDoCliente.DesformataCnpjCpf() : nota.CpfDoCliente.DesformataCnpjCpf(), ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf },
                        InscricaoMunicipal = nota.InscricaoMunicipalDoClienteApenasNumeros
                    },
                    Contato = nota.EmailDoCliente != null ? new tcContato { Email = nota.EmailDoCliente } : null,
                    RazaoSocial = nota.NomeDoCliente,
                    Endereco = new tcEndereco
                    {
                        Endereco = nota.EnderecoDoCliente,
                        Numero = nota.NumeroDoEnderecoDoCliente,
                        Complemento = nota.ComplementoDoEnderecoDoCliente,
                        Bairro = nota.BairroDoCliente,
                        CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDoCliente.ToInt(),
                        Uf = nota.EstadoDoCliente,
                        Cep = nota.CepDoCliente
                    }
                },
                RegimeEspecialTributacao = (sbyte)nota.IdRegimeTributacaoMunicipal.GetValueOrDefault(),
                IncentivoFiscal = (sbyte)(empresa.IsPossuiIncentivoFiscalMunicipio ? 1 : 2)
            };

            // Returns an unsigned declaration; nothing here validates that required fields such as
            // the client document are present.
            return declaracao;
        }
    }

    /// <summary>
    /// Static operations over the NFSe client; none keeps state between calls, so each one builds
    /// its own certificate and client.
    /// </summary>
    public class NFSeElotechService
    {
        /// <summary>
        /// Sent as Homologa in every request, so all calls here target the same environment; being
        /// const, changing it requires recompiling.
        /// </summary>
        private const bool isHomologacao = false;

        /// <summary>
        /// Sends every note of the batch in one request and, on success, records the protocol data
        /// on the batch; any error surfaces as an exception and leaves the batch unchanged.
        /// </summary>
        public static void EnviaLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var service = Services.GetNFSeContenda(certificado);

            // Reads Notas[0] for the registration and CNPJ, so the batch must hold at least one
            // note and all notes are assumed to share that issuer. ListaRps is sized to the note
            // count and filled by the loop below.
            var input = new EnviarLoteRpsEnvio
            {
                IdentificacaoRequerente = new tcIdentificacaoRequerente
                {
                    CpfCnpj = new tcCpfCnpj { Item = empresa.CnpjCpf.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    Homologa = isHomologacao,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    Senha = empresa.SenhaWebServiceNFSe
                },
                LoteRps = new tcLoteRps
                {
                    NumeroLote = lote.NumeroDoLote.ToString(),
                    CpfCnpj = new tcCpfCnpj() { Item = lote.Notas[0].CnpjDaEmpresa.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    QuantidadeRps = lote.Notas.Count,
                    ListaRps = new tcDeclaracaoPrestacaoServico[lote.Notas.Count],
                    versao = "2.03"
                }
            };

            // Starting at -1 with increment before use places the first note at index 0, e.g.
            // three notes fill indexes 0, 1 and 2, exactly the array's length.
            int controle = -1;
            foreach (var nota in lote.Notas)
            {
                controle++;
                input.LoteRps.ListaRps[controle] = new DeclaracaoPrestacaoServicoElotechBuilder().BuildDeclaracao(empresa, nota, "4106209");
            }

            // The call's failures, including transport errors, propagate to the caller without
            // being caught here.
            var response = service.EnviarLoteRps(input);

            // A null response or one with no items is treated as no answer at all.
            if (response == null || !response.Items.Any())
                throw new Exception("Sem resposta do webservice da prefeitura!");

            // An error list as the first item aborts the send; only its first message and its
            // correction are put into the exception text.
            if (response.Items[0] is ListaMensagemRetorno)
            {
                var mensagem = (response.Items[0] as ListaMensagemRetorno).MensagemRetorno[0];
                throw new Exception(mensagem.Mensagem + "\n" + mensagem.Correcao);
            }

            // The response items are read by position: index 1 as the receipt date and index 2 as
            // the protocol string, each left null when the array is shorter. A different type at
            // those positions makes the cast throw.
            lote.DataRecebimento = response.Items.Length > 1 ? (DateTime?)response.Items[1] : null;
            lote.NumeroProtocolo = response.Items.Length > 2 ? (string)response.Items[2] : null;
            lote.Situacao = SituacaoLoteDeRPSVO.Armazenado;
        }

        /// <summary>
        /// Returns the batch status code from the webservice. A batch-level message list maps to
        /// SituacaoLoteDeRPSVO.Erro instead of throwing, so callers can then use
        /// ConsultaErrosDeLote for the per-RPS details.
        /// </summary>
        public static int ConsultaSituacaoDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var service = Services.GetNFSeContenda(certificado);

            var input = new ConsultarLoteRpsEnvio
            {
                IdentificacaoRequerente = new tcIdentificacaoRequerente
                {
                    CpfCnpj = new tcCpfCnpj { Item = empresa.CnpjCpf.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    Homologa = isHomologacao,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    Senha = empresa.SenhaWebServiceNFSe
                },
                NumeroLote = lote.NumeroDoLote.ToString()
            };


            var response = service.ConsultarLoteRps(input);

            if (response.Item is ListaMensagemRetornoLote)
                return SituacaoLoteDeRPSVO.Erro;

            // A general message list means the query itself failed. Every message is joined as
            // "Erro code: message", then its correction and a blank line, into one exception.
            if (response.Item is ListaMensagemRetorno msgRetorno)
            {
                var builder = new StringBuilder();
                foreach (var item in msgRetorno.MensagemRetorno)
                {
                    builder.AppendLine("Erro " + item.Codigo + ": " + item.Mensagem);
                    builder.AppendLine(item.Correcao);
                    builder.AppendLine();
                }

                throw new Exception(builder.ToString());
            }
            return response.Situacao;
        }

        /// <summary>
        /// Expects the batch query to return a note list: when Item is any other type, the as-cast
        /// yields null and the foreach throws.
        /// </summary>
        public static void AtualizaNotasFiscaisDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var service = Services.GetNFSeContenda(certificado);

            var input = new ConsultarLoteRpsEnvio
            {
                IdentificacaoRequerente = new tcIdentificacaoRequerente
                {
                    CpfCnpj = new tcCpfCnpj { Item = empresa.CnpjCpf.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    Homologa = isHomologacao,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    Senha = empresa.SenhaWebServiceNFSe
                },
                NumeroLote = lote.NumeroDoLote.ToString()
            };

            var response = service.ConsultarLoteRps(input);

            foreach (var item in (response.Item as ConsultarLoteRpsRespostaListaNfse).CompNfse)
            {
                var nfse = item.Nfse.InfNfse;

                // Matches each issued note to a batch note by parsing the echoed RPS number and
                // comparing it with NumeroDoRPS. Issued notes with no match are skipped, and a
                // batch note whose NumeroDoRPS is null throws on .Value.
                var nota = lote.Notas.FirstOrDefault(n => n.NumeroDoRPS.Value == nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.ToInt());
                if (nota != null)
                {
                    // Overwrites DataDeEmissao, previously the RPS emission date, with the note's
                    // issue date. The access key and note number stored here are what CancelaNota
                    // sends.
                    nota.NumeroDaNota = nfse.Numero.ToInt();
                    nota.DataDeEmissao = nfse.DataEmissao;
                    nota.ChaveDeAcesso = nfse.ChaveAcesso;
                    nota.CodigoDeVerificacao = nfse.CodigoVerificacao;
                }
            }
        }

        /// <summary>
        /// Returns null unless the batch status is 2 or 3, otherwise a flat list of return messages
        /// from whichever message list the response carries.
        /// </summary>
        public static List<MensagemDeRetornoNfeDTO> ConsultaErrosDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            // Copies code, message and correction for each entry of a general message list.
            List<MensagemDeRetornoNfeDTO> extraiMensagensDeRetorno(ListaMensagemRetorno mensagensRetorno)
            {
                var listaMensagem = new List<MensagemDeRetornoNfeDTO>();
                foreach (var item in mensagensRetorno.MensagemRetorno)
                {
                    var msg = new MensagemDeRetornoNfeDTO
                    {
                        Codigo = item.Codigo,
                        Mensagem = item.Mensagem,
                        Correcao = item.Correcao
                    };
                    listaMensagem.Add(msg);
                }
                return listaMensagem;
            }

            // Batch-level entries carry no correction here; the RPS number is prefixed to the
            // message, e.g. "RPS 15: " followed by the text, so the user can tell which note
            // failed.
            List<MensagemDeRetornoNfeDTO> extraiMensagensDeRetornoLote(ListaMensagemRetornoLote mensagensRetorno)
            {
                var listaMensagem = new List<MensagemDeRetornoNfeDTO>();
                foreach (var item in mensagensRetorno.MensagemRetorno)
                {
                    var msg = new MensagemDeRetornoNfeDTO
                    {
                        Codigo = item.Codigo,
                        Mensagem = ($"RPS {item.IdentificacaoRps.Numero}: " + item.Mensagem),
                    };
                    listaMensagem.Add(msg);
                }
                return listaMensagem;
            }


            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var service = Services.GetNFSeContenda(certificado);

            var input = new ConsultarLoteRpsEnvio
            {
                IdentificacaoRequerente = new tcIdentificacaoRequerente
                {
                    CpfCnpj = new tcCpfCnpj { Item = empresa.CnpjCpf.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    Homologa = isHomologacao,
                    InscricaoMunicipal = lote.Notas[0].InscricaoMunicipalDaEmpresaApenasNumeros,
                    Senha = empresa.SenhaWebServiceNFSe
                },
                NumeroLote = lote.NumeroDoLote.ToString()
            };

            var response = service.ConsultarLoteRps(input);
            // Any other status, such as a batch still being processed, yields null rather than an
            // empty list, so callers must check for null.
            if (response.Situacao != 3 && response.Situacao != 2)
                return null;

            // Anything that is not a general list is treated as a batch-level list; if Item is
            // neither, the cast gives null and the local function throws when reading its
            // messages.
            if (!(response.Item is ListaMensagemRetorno))
                return extraiMensagensDeRetornoLote(response.Item as ListaMensagemRetornoLote);

            return extraiMensagensDeRetorno(response.Item as ListaMensagemRetorno);
        }

        /// <summary>
        /// Cancels one issued note identified by number, issuer and municipality. The note must
        /// already hold NumeroDaNota and ChaveDeAcesso, which AtualizaNotasFiscaisDeLote fills.
        /// CodigoCancelamento is always sent as 1.
        /// </summary>
        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            var certificado = new CertificadoDigitalService().RecuperaCertificado(empresa.NumeroCertificadoNFSe);
            var service = Services.GetNFSeContenda(certificado);

            var input = new CancelarNfseEnvio
            {
                IdentificacaoRequerente = new tcIdentificacaoRequerente
                {
                    CpfCnpj = new tcCpfCnpj { Item = empresa.CnpjCpf.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                    Homologa = isHomologacao,
                    InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                    Senha = empresa.SenhaWebServiceNFSe
                }, 
                Pedido = new tcPedidoCancelamento
                {
                    InfPedidoCancelamento = new tcInfPedidoCancelamento
                    {
                        ChaveAcesso = nota.ChaveDeAcesso,
                        CodigoCancelamento = 1,
                        IdentificacaoNfse = new tcIdentificacaoNfse
                        {
                            CpfCnpj = new tcCpfCnpj { Item = nota.CnpjDaEmpresa.DesformataCnpjCpf(), ItemElementName = ItemChoiceType.Cnpj },
                            CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                            InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                            Numero = nota.NumeroDaNota.ToString()
                        }
                    }
                }
            };

            // Apart from the thrown error below, the response is not inspected, and the nota
            // object is not marked as cancelled.
            var response = service.CancelarNfse(input);

            // Only the first message of an error list is reported, with its correction on a new
            // line.
            if (response.Item is ListaMensagemRetorno)
            {
                var mensagem = (response.Item as ListaMensagemRetorno).MensagemRetorno[0];
                throw new Exception(mensagem.Mensagem + "\n" + mensagem.Correcao);
            }
        }
    }
}
