/*
 * Maps one service nota DTO onto the Rps object that NFSeCuritibaService places in a lote. Taxes
 * are found by name in the nota's Impostos list and copied into the values block, and names
 * outside the known-name list are summed into other retentions. Client data fills the tomador
 * block: CPF or CNPJ is chosen by the client's person type, and the inscrição municipal is sent
 * only for clients in the municipality whose code the caller passes.
 */
using Constants;
using DataTransfer.DTO;
using System.Linq;
using System;
using WebserviceClients.NFSeCuritiba;

namespace CalveRen.Curitiba
{
    /// <summary>
    /// Holds no state, so creating a new instance for each nota, as the service does, gives the
    /// same result as reusing one.
    /// </summary>
    public class RpsCuritibaBuilder
    {
        /// <summary>
        /// NumeroDoRPS and NaturezaTributacaoMunicipal must have values, because their .Value reads
        /// throw when they are null.
        /// </summary>
        public Rps BuildRps(NotaFiscalDeServicosDTO nota, string codigoIbgeDoMunicipio)
        {
            // Each lookup takes the first tax with that exact name, or null when none exists. A
            // null later becomes 0 for its value fields, and for ISS also for the rate and base.
            var iss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var irpj = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");

            // Taxes whose names are not in the constant list count as other retentions. The query
            // is deferred and runs only when the retained values are summed below: two such taxes
            // retaining 10 and 5 give OutrasRetencoes 15.
            var outrasRetencoes = nota.Impostos.Where(i => { return !Constants.Constants.NomeDeImposto.Nomes.Contains(i.NomeDoImposto); });

            // The ISS rate is divided by 100, so a stored 5 is sent as 5/100. IssRetido is Sim
            // only when ISS exists with a nonzero retained value. ValorIss takes the amount due,
            // while ValorIssRetido takes the amount retained. Dots are stripped from the service
            // code, so 1.05 becomes 105. The tax burden text follows the discrimination with no
            // separator. Only the exact string Sim marks cultural incentive or Simples Nacional. A
            // null or blank CEP becomes 0. A contact is added only when the email is not null.
            return new Rps
            {
                InfRps = new tcInfRps
                {
                    DataEmissao = nota.DataDeEmissao,
                    IdentificacaoRps = new tcIdentificacaoRps
                    {
                        Numero = (ulong)nota.NumeroDoRPS.Value,
                        Tipo = (byte)TipoRps.RPS
                    },
                    NaturezaOperacao = (byte)nota.NaturezaTributacaoMunicipal.Value,
                    Prestador = new tcIdentificacaoPrestador
                    {
                        Cnpj = nota.CnpjDaEmpresaApenasNumeros,
                        InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros
                    },
                    IncentivadorCultural = (byte)(nota.IncentivadorCultural == "Sim" ? SimNao.Sim : SimNao.Nao),
                    OptanteSimplesNacional = (byte)(nota.OptanteSimplesNacional == "Sim" ? SimNao.Sim : SimNao.Nao),
                    RegimeEspecialTributacao = (byte?)nota.IdRegimeTributacaoMunicipal,
                    Servico = new tcDadosServico
                    {
                        CodigoMunicipio = Convert.ToInt32(nota.CodigoDoIbgeDoMunicipioDePrestacao),
                        Discriminacao = nota.DiscriminacaoDosServicos + nota.TextoCargaTributaria,
                        ItemListaServico = nota.CodigoDoServicoISS.Replace(".", ""),
                        Valores = new tcValores
                        {
                            ValorServicos = nota.ValorTotalDosServicos,
                            Aliquota = iss == null ? 0 : (iss.Aliquota / 100),
                            BaseCalculo = iss == null ? 0 : iss.BaseDeCalculoDoImposto,
                            ValorLiquidoNfse = nota.ValorTotalLiquido,
                            IssRetido = (byte)((iss == null || iss.ValorRetido == 0) ? SimNao.Nao : SimNao.Sim),
                            DescontoCondicionado = nota.ValorDescontoCondicionado,
                            DescontoIncondicionado = nota.ValorDescontoIncondicionado,
                            ValorDeducoes = nota.ValorDeducoes,
                            OutrasRetencoes = outrasRetencoes.Select(imposto => imposto.ValorRetido).Sum(),
                            ValorCofins = cofins == null ? 0 : cofins.ValorRetido,
                            ValorCsll = csll == null ? 0 : csll.ValorRetido,
                            ValorInss = inss == null ? 0 : inss.ValorRetido,
                            ValorIr = irpj == null ? 0 : irpj.ValorRetido,
                            ValorIss = iss == null ? 0 : iss.ValorDevido,
                            ValorPis = pis == null ? 0 : pis.ValorRetido,
                            ValorIssRetido = iss == null ? 0 : iss.ValorRetido
                        }
                    },
                    Status = (byte)StatusRps.Normal,
                    Tomador = new tcDadosTomador
                    {
                        Endereco = new tcEndereco
                        {
                            Bairro = nota.BairroDoCliente,
                            Cep = nota.CepDoCliente == null || nota.CepDoCliente.Trim().Length == 0 ? 0 : Convert.ToInt32(nota.CepDoCliente),
                            CodigoMunicipio = Convert.ToInt32(nota.CodigoDoIbgeDoMunicipioDoCliente),
                            Complemento = nota.ComplementoDoEnderecoDoCliente,
                            Endereco = nota.EnderecoDoCliente,
                            Numero = nota.NumeroDoEnderecoDoCliente,
                            Uf = nota.EstadoDoCliente
                        },
                        IdentificacaoTomador = new tcIdentificacaoTomador
                        {
                            CpfCnpj = new tcCpfCnpj
                            {
                                Cnpj = nota.ClientePessoaJuridica ? nota.CnpjDoClienteApenasNumeros : null,
                                Cpf = nota.ClientePessoaJuridica ? null : nota.CpfDoClienteApenasNumeros
                            },
                            InscricaoMunicipal = nota.CodigoDoIbgeDoMunicipioDoCliente == codigoIbgeDoMunicipio ? nota.InscricaoMunicipalDoClienteApenasNumeros : null
                        },
                        Contato = nota.EmailDoCliente != null ? new tcContato { Email = nota.EmailDoCliente } : null,
                        RazaoSocial = nota.NomeDoCliente
                    }
                }
            };
        }
    }
}
