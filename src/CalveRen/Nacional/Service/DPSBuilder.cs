/*
 * Turns a company and an invoice into a national-layout DPS object tree. Taxes are looked up by
 * name in nota.Impostos, and every amount goes through the local valor formatter. The Id
 * concatenates the issuing municipality, the issuer's document, the series and the RPS number,
 * each padded to a fixed width. The method only builds and returns the object; it does no I/O.
 */
using System.Globalization;
using System.Linq;
using CalveRen.Nacional.Types.DPS;
using DataTransfer.DTO;
using Infra.TypeExtension;

namespace CalveRen.Nacional.Service
{
    public class DPSBuilder
    {
        public TCDPS BuildDPS(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            // Each lookup takes the first entry with exactly that name (case-sensitive), or null;
            // a null tax becomes a 0 amount below. Impostos itself must not be null, since
            // FirstOrDefault throws on a null source. Later duplicates of a name are ignored here
            // but still count in the federal total.
            var iss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var irpj = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            // Formats with two decimals and a dot separator whatever the thread culture: 1500m
            // becomes "1500.00" and 2.5m becomes "2.50".
            string valor(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);

            // The headquarters' IBGE code is used both as cLocEmi and as the start of the Id, so
            // the two always agree.
            var cLocEmi = empresa.EnderecoDaSede.CodigoIbgeDoMunicipio;
            // A 14-digit value is marked "2" in the Id. Any other length is marked "1" and
            // left-padded with zeros to 14 digits.
            var inscricaoFederal = nota.CnpjDaEmpresaApenasNumeros;
            // A null, empty or blank series falls back to "1", and the same value goes into both
            // the serie element and the Id.
            var serie = string.IsNullOrWhiteSpace(nota.Serie) ? "1" : nota.Serie;
            // Id example: cLocEmi "4204202", a 14-digit document D, series "1" and RPS 1 give
            // "DPS4204202" + "2" + D + "00001" + "000000000000001". PadLeft never truncates, so a
            // longer series or number makes a longer Id.
            var nDPS = nota.NumeroDoRPS.ToString();

            // tpAmb is "1" in production, else "2". dCompet uses DataDeReferencia when present,
            // else the emission date. opSimpNac is "3" for Simples Nacional optants, else "1", and
            // regEspTrib defaults to "0". The discount group is left out when both discounts add
            // up to zero, and the PIS/COFINS group when neither tax exists. tpRetISSQN is "2" when
            // ISS has a retained value above zero; tpRetPisCofins is "1" when PIS plus COFINS
            // retained exceeds zero. vTotTribFed sums ValorDevido of every tax not named ISS, so
            // PIS 10 plus COFINS 46 gives "56.00".
            return new TCDPS
            {
                versao = "1.00",
                infDPS = new TCInfDPS
                {
                    Id = "DPS" + cLocEmi + (inscricaoFederal.Length == 14 ? "2" : "1") + inscricaoFederal.PadLeft(14, '0') + serie.PadLeft(5, '0') + nDPS.PadLeft(15, '0'),
                    tpAmb = empresa.IsAmbienteDeProducaoNFSe ? "1" : "2",
                    dhEmi = nota.DataDeEmissao.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    verAplic = "CalveRen.NFSe",
                    serie = serie,
                    nDPS = nDPS,
                    dCompet = (nota.DataDeReferencia ?? nota.DataDeEmissao).ToString("yyyy-MM-dd"),
                    tpEmit = "1",
                    cLocEmi = cLocEmi,
                    prest = new TCInfoPrestador
                    {
                        CNPJ = inscricaoFederal,
                        IM = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                        regTrib = new TCRegTrib
                        {
                            opSimpNac = empresa.IsOptanteSimplesNacional ? "3" : "1",
                            regEspTrib = (nota.IdRegimeTributacaoMunicipal ?? 0).ToString()
                        }
                    },
                    toma = new TCInfoPessoa
                    {
                        Item = nota.CnpjCpfDoCliente.DesformataCnpjCpf(),
                        ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.CNPJ : ItemChoiceType.CPF,
                        xNome = nota.NomeDoCliente,
                        end = new TCEndereco
                        {
                            endNac = new TCEnderNac { cMun = nota.CodigoDoIbgeDoMunicipioDoCliente, CEP = nota.CepDoCliente.RemoveNonNumericChars() },
                            xLgr = nota.EnderecoDoCliente,
                            nro = nota.NumeroDoEnderecoDoCliente,
                            xCpl = nota.ComplementoDoEnderecoDoCliente,
                            xBairro = nota.BairroDoCliente
                        },
                        email = nota.EmailDoCliente
                    },
                    serv = new TCServ
                    {
                        locPrest = new TCLocPrest { cLocPrestacao = nota.CodigoDoIbgeDoMunicipioDePrestacao },
                        cServ = new TCCServ
                        {
                            cTribNac = nota.CodigoNacionalDoServico.RemoveNonNumericChars(),
                            xDescServ = nota.DiscriminacaoDosServicos,
                            cNBS = nota.CodigoServicoNbs.RemoveNonNumericChars()
                        }
                    },
                    valores = new TCInfoValores
                    {
                        vServPrest = new TCVServPrest { vServ = valor(nota.ValorTotalDosServicos) },
                        vDescCondIncond = nota.ValorDescontoIncondicionado + nota.ValorDescontoCondicionado == 0 ? null : new TCVDescCondIncond
                        {
                            vDescIncond = valor(nota.ValorDescontoIncondicionado),
                            vDescCond = valor(nota.ValorDescontoCondicionado)
                        },
                        trib = new TCInfoTributacao
                        {
                            tribMun = new TCTribMunicipal
                            {
                                tribISSQN = "1",
                                pAliq = valor(iss?.Aliquota ?? 0),
                                tpRetISSQN = (iss?.ValorRetido ?? 0) > 0 ? "2" : "1"
                            },
                            tribFed = new TCTribFederal
                            {
                                piscofins = pis == null && cofins == null ? null : new TCTribOutrosPisCofins
                                {
                                    CST = "01",
                                    vPis = valor(pis?.ValorDevido ?? 0),
                                    vCofins = valor(cofins?.ValorDevido ?? 0),
                                    tpRetPisCofins = (pis?.ValorRetido ?? 0) + (cofins?.ValorRetido ?? 0) > 0 ? "1" : "2"
                                },
                                vRetCP = valor(inss?.ValorRetido ?? 0),
                                vRetIRRF = valor(irpj?.ValorRetido ?? 0),
                                vRetCSLL = valor(csll?.ValorRetido ?? 0)
                            },
                            totTrib = new TCTribTotal
                            {
                                vTotTrib = new TCTribTotalMonet
                                {
                                    vTotTribFed = valor(nota.Impostos.Where(i => i.NomeDoImposto != "ISS").Sum(i => i.ValorDevido)),
                                    vTotTribEst = valor(0),
                                    vTotTribMun = valor(iss?.ValorDevido ?? 0)
                                }
                            }
                        }
                    }
                }
            };
        }
    }
}
