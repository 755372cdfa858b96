/*
 * Builds a Sonner-schema service declaration from a company and a service note, turning the note's
 * tax list into the declaration's amounts. Taxes are first looked up by exact name. The whole
 * object tree is then built in one initializer: RPS identification, service values with their
 * Specified flags, ISS retention and incidence, provider, and customer. Zero amounts are flagged
 * as not specified so they can be left out of the serialized output. Nothing is kept between
 * calls.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using MelvaRo.Sonner.nfse;
using Infra.TypeExtension;

using Constants.VO;
using NomeDeImposto = Constants.Constants.NomeDeImposto;

namespace CalveRen.Sonner
{
    public class DeclaracaoPrestacaoServicoSonnerFactory
    {
        /// <summary>
        /// Requires nota.NaturezaTributacaoMunicipal to have a value, because ExigibilidadeISS
        /// reads it with .Value and throws InvalidOperationException when null; nota.Impostos must
        /// also be non-null. The provider is always tagged as a CNPJ. For the customer, the
        /// document is the CNPJ for legal entities and the CPF otherwise. Contato exists only when
        /// the email is non-null, and the address city code is always marked specified.
        /// </summary>
        public tcDeclaracaoPrestacaoServico CriaRps(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string codigoIbgeDoMunicipio)
        {
            // ISS feeds three places. ValorDevido becomes ValorIss, and Aliquota is marked
            // specified whenever an ISS entry exists, even at zero. A positive ValorRetido makes
            // IssRetido Sim with the customer as ResponsavelRetencao. Without retention, IssRetido
            // is Nao and the responsible party is Prestador, but ResponsavelRetencaoSpecified is
            // false, so that field is left out.
            var impostoDeServicoDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            // Each retained federal tax below is copied with a Specified flag that is true only
            // for values above zero. Under the XmlSerializer convention these types follow, a
            // false flag omits the element, so a zero or missing tax is not sent.
            var impostoDeRetencaoPisDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var impostoDeRetencaoCofinsDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var impostoDeRetencaoIrpjDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var impostoDeRetencaoCsllDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var impostoDeRetencaoInssDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            // Taxes whose names are not in NomeDeImposto.Nomes are summed into OutrasRetencoes;
            // the query is lazy and runs at that Sum. Example: two such entries retaining 10.00
            // and 5.00 give 15.00, and none gives 0.
            var impostosNaoTratados = nota.Impostos.Where(i => !NomeDeImposto.Nomes.Contains(i.NomeDoImposto));
            // Id is "rps" followed by the RPS number, so 42 gives "rps42". Serie falls back to
            // "NFSe" when blank. Discriminacao appends the tax burden text with no separator.
            // MunicipioIncidencia carries the provision city's IBGE code only when the nature is
            // one of the three Elotech codes listed; otherwise it is 0 and not specified. The
            // different null fallbacks in those two expressions are never reached, since
            // ExigibilidadeISS, assigned earlier, already throws on null.
            var declaracaoServico = new tcDeclaracaoPrestacaoServico
            {
                InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
                {
                    Id = $"rps{nota.NumeroDoRPS}",
                    Rps = new tcInfRps
                    {
                        IdentificacaoRps = new tcIdentificacaoRps
                        {
                            Numero = nota.NumeroDoRPS.ToString(),
                            Serie = string.IsNullOrWhiteSpace(nota.Serie) ? "NFSe" : nota.Serie,
                            Tipo = (sbyte)tcTipoRps.RPS
                        },
                        DataEmissao = nota.DataDeEmissao,
                        Status = (sbyte)tcStatusRps.Normal
                    },
                    Competencia = nota.DataDeEmissao,
                    Servico = new tcDadosServico
                    {
                        Valores = new tcValoresDeclaracaoServico()
                        {
                            ValorServicos = nota.ValorTotalDosServicos,
                            ValorDeducoes = nota.ValorDeducoes,
                            ValorDeducoesSpecified = nota.ValorDeducoes > 0,
                            ValorPis = (impostoDeRetencaoPisDaEmpresa?.ValorRetido ?? 0),
                            ValorPisSpecified = (impostoDeRetencaoPisDaEmpresa?.ValorRetido ?? 0) > 0,
                            ValorCofins = (impostoDeRetencaoCofinsDaEmpresa?.ValorRetido ?? 0),
                            ValorCofinsSpecified = (impostoDeRetencaoCofinsDaEmpresa?.ValorRetido ?? 0) > 0,
                            ValorInss = (impostoDeRetencaoInssDaEmpresa?.ValorRetido ?? 0),
                            ValorInssSpecified = (impostoDeRetencaoInssDaEmpresa?.ValorRetido ?? 0) > 0,
                            ValorIr = (impostoDeRetencaoIrpjDaEmpresa?.ValorRetido ?? 0),
                            ValorIrSpecified = (impostoDeRetencaoIrpjDaEmpresa?.ValorRetido ?? 0) > 0,
                            ValorCsll = (impostoDeRetencaoCsllDaEmpresa?.ValorRetido ?? 0),
                            ValorCsllSpecified = (impostoDeRetencaoCsllDaEmpresa?.ValorRetido ?? 0) > 0,
                            OutrasRetencoes = impostosNaoTratados.Sum(i => i.ValorRetido),
                            ValorIss = (impostoDeServicoDaEmpresa?.ValorDevido ?? 0),
                            Aliquota = impostoDeServicoDaEmpresa == null ? 0 : impostoDeServicoDaEmpresa.Aliquota, AliquotaSpecified = impostoDeServicoDaEmpresa != null,
                            DescontoIncondicionado = nota.ValorDescontoIncondicionado, DescontoIncondicionadoSpecified = nota.ValorDescontoIncondicionado > 0,
                            DescontoCondicionado = nota.ValorDescontoCondicionado, DescontoCondicionadoSpecified = nota.ValorDescontoCondicionado > 0,
                        },
                        IssRetido = (sbyte)((impostoDeServicoDaEmpresa?.ValorRetido ?? 0) > 0 ? tcSimNao.Sim : tcSimNao.Nao),
                        ResponsavelRetencao = (sbyte)((impostoDeServicoDaEmpresa?.ValorRetido ?? 0) > 0 ? tcResponsavelRetencao.Tomador : tcResponsavelRetencao.Prestador),
                        ResponsavelRetencaoSpecified = (impostoDeServicoDaEmpresa?.ValorRetido ?? 0) > 0, 
                        Discriminacao = nota.DiscriminacaoDosServicos+nota.TextoCargaTributaria,
                        CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                        ExigibilidadeISS = (sbyte)nota.NaturezaTributacaoMunicipal.Value,
                        MunicipioIncidencia = (new[]
                            {NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo,
                            NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo,
                            NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo }.Contains(
                                nota.NaturezaTributacaoMunicipal.GetValueOrDefault())
                            ? nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt()
                            : 0),
                        MunicipioIncidenciaSpecified = (new[]
                            {NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo,
                            NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo,
                            NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo }.Contains(
                                nota.NaturezaTributacaoMunicipal??-1)),
                        ItemListaServico = nota.CodigoDoServicoISS,
                        CodigoCnaeSpecified = false
                    },
                    Prestador = new tcIdentificacaoPrestador
                    {
                        CpfCnpj = new tcCpfCnpj { Item = nota.CnpjDaEmpresaApenasNumeros, ItemElementName = ItemChoiceType.Cnpj },
                        InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                    },
                    Tomador = new tcDadosTomador
                    {
                        IdentificacaoTomador = new tcIdentificacaoTomador
                        {
                            CpfCnpj = new tcCpfCnpj
                            {
                                Item = nota.ClientePessoaJuridica ? nota.CnpjDoClienteApenasNumeros : nota.CpfDoClienteApenasNumeros,
                                ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf
                            },
                            InscricaoMunicipal = nota.InscricaoMunicipalDoClienteApenasNumeros,
                        },
                        Contato = nota.EmailDoCliente != null ? new tcContato { Email = nota.EmailDoCliente } : null,
                        RazaoSocial = nota.NomeDoCliente,
                        Endereco = new tcEndereco
                        {
                            Endereco = nota.EnderecoDoCliente,
                            Numero = nota.NumeroDoEnderecoDoCliente,
                            Complemento = nota.ComplementoDoEnderecoDoCliente,
                            Bairro = nota.BairroDoCliente,
                            CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDoCliente.ToInt(), CodigoMunicipioSpecified = true,
                            Uf = nota.EstadoDoCliente,
                            Cep = nota.CepDoCliente
                        }
                    },
                    RegimeEspecialTributacao = (sbyte)(nota.IdRegimeTributacaoMunicipal ?? 0)
                    , IncentivoFiscal = (sbyte)(empresa.IsPossuiIncentivoFiscalMunicipio ? tcSimNao.Sim : tcSimNao.Nao),
                    OptanteSimplesNacional = (sbyte)(nota.OptanteSimplesNacional == "Sim" ? tcSimNao.Sim : tcSimNao.Nao),
                }
            };
            // OptanteSimplesNacional is Sim only for the exact string "Sim", and a null special
            // regime becomes 0.
            return declaracaoServico;
        }
    }
}
