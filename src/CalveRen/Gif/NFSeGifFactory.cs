/*
 * Builds a service-invoice object of the NFSe type from the NFSeCampoBom client, using an invoice
 * DTO and a company DTO. A single method first picks six taxes by name from the invoice's tax
 * list. It then fills the issuer, customer, one service item, the totals and the additional-info
 * lines in one object initializer, and adds the reimbursement entries after that. Two local
 * functions help it: one maps a state abbreviation to TUf, and the other splits the service
 * description into lines. Every amount is formatted with the invariant culture, so decimals use a
 * period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Infra.TypeExtension;
using WebserviceClients.NFSeCampoBom;

namespace CalveRen.Gif
{
    /// <summary>
    /// Has no fields or state, so one instance can build any number of invoices.
    /// </summary>
    public class NFSeGifFactory
    {
        /// <summary>
        /// Dereferences nota.Impostos, nota.Reembolsos and empresa.EnderecoDaSede without checks,
        /// so these must not be null. It throws if either state abbreviation is not recognised. It
        /// also changes nota.DiscriminacaoDosServicos, so calling it twice with the same DTO
        /// appends the tax-burden text twice.
        /// </summary>
        public NFSe CriaNFSe(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, string codigoIbgeEstadoEmitente)
        {
            // Matching is exact and case-sensitive, and only the first entry with each name is
            // used. A tax that is absent leaves its variable null, and every later use falls back
            // to 0 through ?. and ??.
            var iss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var irpj = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            
            // Upper-cases the input first, so "rs" and "RS" both give TUf.RS. A null abbreviation
            // throws a NullReferenceException at ToUpper.
            TUf obtemTUf(string siglaDaUF)
            {
                siglaDaUF = siglaDaUF.ToUpper();
                switch (siglaDaUF)
                {
                    case "AC": return TUf.AC;
                    case "AL": return TUf.AL;
                    case "AM": return TUf.AM;
                    case "AP": return TUf.AP;
                    case "BA": return TUf.BA;
                    case "CE": return TUf.CE;
                    case "DF": return TUf.DF;
                    case "ES": return TUf.ES;
                    case "EX": return TUf.EX;
                    case "GO": return TUf.GO;
                    case "MA": return TUf.MA;
                    case "MG": return TUf.MG;
                    case "MS": return TUf.MS;
                    case "MT": return TUf.MT;
                    case "PA": return TUf.PA;
                    case "PB": return TUf.PB;
                    case "PE": return TUf.PE;
                    case "PI": return TUf.PI;
                    case "PR": return TUf.PR;
                    case "RJ": return TUf.RJ;
                    case "RN": return TUf.RN;
                    case "RO": return TUf.RO;
                    case "RR": return TUf.RR;
                    case "RS": return TUf.RS;
                    case "SC": return TUf.SC;
                    case "SE": return TUf.SE;
                    case "SP": return TUf.SP;
                    case "TO": return TUf.TO;
                    default:
                        // Any value outside the list, including an empty string, aborts the whole
                        // build. The message shows the upper-cased value.
                        throw new Exception(string.Concat("Sigla do estado ", siglaDaUF, " incorreta!"));
                }
            }
            
            #region Segmenta Discriminação do Servicos
            // Called only once, from the infAdic entry of the initializer below, and its result is
            // copied into an array there.
            IEnumerable<string> segmentaDiscriminacaoDoServicos()
            {
                // Writes back into the DTO's own field instead of a local copy, so the caller sees
                // the added text after the method returns.
                nota.DiscriminacaoDosServicos += $"\r\n{nota.TextoCargaTributaria}\r\n";
                
                // Splitting on '\r' and '\n' separately leaves an empty entry between the two
                // characters of each CRLF. For example, "S" becomes "S\r\nX\r\n" after the append,
                // which splits into "S", "", "X", "", "".
                var linhasDaDescricao = nota.DiscriminacaoDosServicos.Split('\r', '\n');
                // Vamos garantir que cada linha tem no máximo 255 caracteres, por insuficiência de código das prefeituras
                var linhasDaDescricaoFormatadas = new List<string>();
                foreach (var linha in linhasDaDescricao)
                {
                    // AddRange keeps the pieces of each line in order, so the original line order
                    // is preserved across the split.
                    linhasDaDescricaoFormatadas.AddRange(linha.ToIEnumerable(255));
                }
            
                return linhasDaDescricaoFormatadas;
            }
            #endregion
            
    		// Everything is built in a single expression, so a bad issuer or customer state throws
    		// before any object is returned. cNFSe holds the last 9 characters of the access key
    		// and refNF holds the whole key. dEmi comes from the invoice, but hEmi is the current
    		// clock time as HH:mm. ambienteEmi is "1" in production and "2" otherwise. The issuer
    		// phone keeps only its digits, is left-padded to 12, and is prefixed with "55": "(51)
    		// 3333-4444" becomes "5133334444", then "005133334444", then "55005133334444".
    		// regimeTrib is "1" for Simples Nacional and "3" otherwise. A blank customer CEP
    		// becomes "00000000".
    		var nfse = new NFSe
            {
                infNFSe = new infNFSe
                {
                    versao = "1.1",
                    Id = new Id
                    {
                        cNFSe = nota.ChaveDeAcesso.Right(9),
                        mod = "90",
                        serie = nota.Serie,
                        nNFSe = nota.NumeroDaNota.ToString(),
                        dEmi = nota.DataDeEmissao,
                        hEmi = DateTime.Now.ToString("HH:mm"),
                        tpNF = "1",
                        refNF = nota.ChaveDeAcesso,
                        ambienteEmi = empresa.IsAmbienteDeProducaoNFSe ? "1" : "2"
                    },
                    prest = new prest
                    {
                        CNPJ = nota.CnpjDaEmpresa.RemoveNonNumericChars().PadLeft(14, '0'),
                        xNome = empresa.RazaoSocial,
                        xFant = empresa.Nome,
                        IM = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                        xEmail = empresa.Email.Truncate(50),
                        // Endereço não precisa de idêntificação exceto o número
                        end = new end
                        {
                            xLgr = empresa.EnderecoDaSede.Logradouro,
                            nro = empresa.EnderecoDaSede.Numero.Truncate(6),
                            xCpl = empresa.EnderecoDaSede.Complemento,
                            xBairro = empresa.EnderecoDaSede.Bairro,
                            cMun = empresa.EnderecoDaSede.CodigoIbgeDoMunicipio,
                            xMun = empresa.EnderecoDaSede.NomeDoMunicipio.Truncate(60),
                            UF = obtemTUf(empresa.EnderecoDaSede.SiglaDoEstado),
                            CEP = empresa.EnderecoDaSede.Cep.RemoveNonNumericChars(),
                            cPais = Constants.VO.PaisVO.Brasil.CodigoRfb.PadLeft(5, '0'),
                            xPais = Constants.VO.PaisVO.Brasil.Nome
                        },
                        fone = "55" + empresa.Telefone.RemoveNonNumericChars().PadLeft(12, '0'),
                        regimeTrib = empresa.IsOptanteSimplesNacional ? "1" : "3"
                    },

                    TomS = new TomS
                    {
                        Item = nota.CnpjCpfDoCliente.RemoveNonNumericChars(),
                        ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.CNPJ : ItemChoiceType.CPF,
                        xNome = nota.NomeDoCliente,
                        // Endereço não precisa de idêntificação exceto o número e verificar se o id do município
                        // É o mesmo do em nosso sistema
                        ender = new ender
                        {
                            xLgr = nota.EnderecoDoCliente,
                            nro = nota.NumeroDoEnderecoDoCliente.Truncate(6),
                            xCpl = nota.ComplementoDoEnderecoDoCliente,
                            xBairro = nota.BairroDoCliente,
                            cMun = nota.CodigoDoIbgeDoMunicipioDoCliente,
                            xMun = nota.MunicipioDoCliente.Truncate(60),
                            UF = obtemTUf(nota.EstadoDoCliente),
                            UFSpecified = true, // https://stackoverflow.com/questions/27677099/how-can-i-use-c-sharp-to-make-an-element-required-in-the-xml-schema
                            CEP = string.IsNullOrWhiteSpace(nota.CepDoCliente) ? "00000000" : nota.CepDoCliente.RemoveNonNumericChars(),
                            cPais = Constants.VO.PaisVO.Brasil.CodigoRfb.PadLeft(5, '0'),
                            xPais = Constants.VO.PaisVO.Brasil.Nome
                        },
                        xEmail = nota.EmailDoCliente.Truncate(120),
                        IM = nota.InscricaoMunicipalDoCliente.RemoveNonNumericChars(),
                        IE = nota.InscricaoEstadualDoCliente.RemoveNonNumericChars()
                    },
                    det = new[] {
                        new det
                        {
                            // The invoice always has exactly one item. Its quantity is "1.00" and
                            // its unit value is the full services value. Its vServ is that value
                            // minus the unconditional discount, so 1000.00 and 100.00 give
                            // "1000.00" and "900.00". For Simples Nacional companies the item's
                            // ISS base, rate and value are "0.00", but total.ISS still carries the
                            // ISS figures. pRetIR reads irpj.PercentagemRetencao only when the IR
                            // retained is non-zero, which also means irpj is non-null there. ISS
                            // and INSS use BaseDeCalculoDoImposto, while IR, COFINS, CSLL and PIS
                            // use BaseDeCalculoDaRetencao.
                            nItem = "1",
                            serv = new serv
                            {
                                cServ = nota.CodigoMunicipalDoServico,
                                cLCServ = nota.CodigoDoServicoISS.Replace(".", ""),
                                xServ = string.IsNullOrWhiteSpace(nota.DescricaoResumida) ? (nota.CodigoDoServicoISS.Replace(".","") + " - " + nota.DescricaoDoServicoISS) : nota.DescricaoResumida,
                                localTributacao = nota.CodigoDoIbgeDoMunicipioDePrestacao,
                                uTrib = "UN",
                                qTrib = "1.00",
                                vUnit = nota.ValorTotalDosServicos.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vServ = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vDesc = nota.ValorDescontoIncondicionado.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCISS = empresa.IsOptanteSimplesNacional ? "0.00" : (iss?.BaseDeCalculoDoImposto ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pISS = empresa.IsOptanteSimplesNacional ? "0.00" : (iss?.Aliquota ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vISS = empresa.IsOptanteSimplesNacional ? "0.00" : (iss?.ValorDevido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCINSS = (inss?.BaseDeCalculoDoImposto ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pRetINSS = (inss?.PercentagemRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vRetINSS = (inss?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCRetIR = (irpj?.BaseDeCalculoDaRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pRetIR = (irpj?.ValorRetido ?? 0m) == 0m ? "0.00" : irpj.PercentagemRetencao.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vRetIR = (irpj?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCCOFINS = (cofins?.BaseDeCalculoDaRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pRetCOFINS = (cofins?.PercentagemRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vRetCOFINS = (cofins?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCCSLL = (csll?.BaseDeCalculoDaRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pRetCSLL = (csll?.PercentagemRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vRetCSLL = (csll?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vBCPISPASEP = (pis?.BaseDeCalculoDaRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                pRetPISPASEP = (pis?.PercentagemRetencao ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                vRetPISPASEP = (pis?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            },
                        }
                    },
                    total = new total
                    {
                        vServ = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vDesc = nota.ValorDescontoIncondicionado.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vtNF = (nota.Reembolsos.Sum(r => r.ValorDoReembolso) + nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vtLiq = (nota.ValorDoReembolso + nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado - nota.ValorImpostosRetidos).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vReemb = nota.Reembolsos.Sum(r => r.ValorDoReembolso).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        Ret = new Ret
                        {
                            vRetCOFINS = (cofins?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            vRetCSLL = (csll?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            vRetINSS = (inss?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            vRetIR = (irpj?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            vRetPISPASEP = (pis?.ValorRetido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                        },
                        ISS = new ISS
                        {
                            vBCISS = (iss?.BaseDeCalculoDoImposto ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture),
                            vISS = (iss?.ValorDevido ?? 0m).ToString(System.Globalization.CultureInfo.InvariantCulture)
                        }
                    },
                    infAdicLT = nota.CodigoDoIbgeDoMunicipioDePrestacao,
                    infAdic = segmentaDiscriminacaoDoServicos().ToArray()
                },
            };

            // The totals above also use the reimbursement list. vReemb is its sum, and vtNF is
            // that sum plus services minus discount. vtLiq instead adds nota.ValorDoReembolso and
            // subtracts ValorImpostosRetidos. With services 1000, discount 100, reimbursements 50
            // and 30, ValorDoReembolso 80 and retained taxes 40, vtNF is 980 and vtLiq is 940.
            if (nota.Reembolsos.Any())
            {
                // Indexing with Count and [i] requires Reembolsos to be a list rather than just
                // any sequence. nItem is 1-based, so the first reimbursement is "1".
                nfse.infNFSe.reembolso = new reembolso[nota.Reembolsos.Count];
                for (int i = 0; i < nota.Reembolsos.Count; i++)
                {
                    // vRepasseTerceiros is fixed at "0.00". The total, discount and net values
                    // come straight from each reimbursement, without being recomputed here.
                    nfse.infNFSe.reembolso[i] = new reembolso
                    {
                        descricao = nota.Reembolsos[i].Descricao,
                        nItem = (i + 1).ToString(),
                        vTotal = nota.Reembolsos[i].ValorDoReembolso.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vDesc = nota.Reembolsos[i].ValorDoDesconto.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        vRepasseTerceiros = "0.00",
                        vLiq = nota.Reembolsos[i].ValorLiquido.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    };
                }
            } else {
                // When there are no reimbursements the field is set to null rather than to an
                // empty array.
                nfse.infNFSe.reembolso = null;
            }

            // The object is returned as built and is not serialized or sent here.
            return nfse;
        }
    }
}
