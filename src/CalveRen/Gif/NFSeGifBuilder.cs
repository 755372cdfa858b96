using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DataTransfer.DTO;
using Facilities.Caches;
using Infra.TypeExtension;
using Constants.VO;
using DataTransfer;
using WebserviceClients.NFSeCampoBom;
using Infra;
using Facilities.Caches.Cache;

namespace CalveRen.Gif
{
    /// <summary>
    /// Builds the NFSe document for the NFSeCampoBom client from a nota and its company. Building
    /// has a side effect: SegmentaDiscriminacaoDoServicos appends to nota.DiscriminacaoDosServicos,
    /// so building twice for the same nota repeats the tax text.
    /// </summary>
    public class NFSeGifBuilder
    {
        public NFSe BuildNFSe(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, string codigoIbgeEstadoEmitente)
        {
            var ISS = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var PIS = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var COFINS = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var IRPJ = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var CSLL = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var INSS = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");

            // Uppercases a two-letter UF and maps it to TUf, EX included. Any other sigla throws
            // an exception naming it, and a null sigla fails on ToUpper.
            TUf obtemTUf(string siglaDaUF)
            {
                siglaDaUF = siglaDaUF.ToUpper();
                switch (siglaDaUF)
                {
                    case "AC":
                        return TUf.AC;
                    case "AL":
                        return TUf.AL;
                    case "AM":
                        return TUf.AM;
                    case "AP":
                        return TUf.AP;
                    case "BA":
                        return TUf.BA;
                    case "CE":
                        return TUf.CE;
                    case "DF":
                        return TUf.DF;
                    case "ES":
                        return TUf.ES;
                    case "EX":
                        return TUf.EX;
                    case "GO":
                        return TUf.GO;
                    case "MA":
                        return TUf.MA;
                    case "MG":
                        return TUf.MG;
                    case "MS":
                        return TUf.MS;
                    case "MT":
                        return TUf.MT;
                    case "PA":
                        return TUf.PA;
                    case "PB":
                        return TUf.PB;
                    case "PE":
                        return TUf.PE;
                    case "PI":
                        return TUf.PI;
                    case "PR":
                        return TUf.PR;
                    case "RJ":
                        return TUf.RJ;
                    case "RN":
                        return TUf.RN;
                    case "RO":
                        return TUf.RO;
                    case "RR":
                        return TUf.RR;
                    case "RS":
                        return TUf.RS;
                    case "SC":
                        return TUf.SC;
                    case "SE":
                        return TUf.SE;
                    case "SP":
                        return TUf.SP;
                    case "TO":
                        return TUf.TO;
                    default:
                        throw new Exception("Sigla do estado " + siglaDaUF + " incorreta!");
                }
            }
            // cNFSe is the last 9 characters of ChaveDeAcesso, while refNF carries the whole key.
            // hEmi comes from the current clock, not from DataDeEmissao. dCompet falls back to the
            // emission date. ambienteEmi is "1" in production and "2" otherwise. CNPJ is
            // left-padded to 14 digits. The phone is "55" plus digits padded to 12, so
            // "1234567890" becomes "55001234567890". Text fields are cut to 6, 50, 60 or 120
            // characters, and a blank client CEP is sent as "00000000".
            var nfse = new NFSe
            {
                infNFSe = new infNFSe
                {
                    versao = "1.1",
                    Id = new Id
                    {
                        cNFSe = nota.ChaveDeAcesso.Right(9),
                        mod ="90",
                        serie = nota.Serie,
                        nNFSe = nota.NumeroDaNota.ToString(),
                        dEmi = nota.DataDeEmissao,
                        hEmi = DateTime.Now.ToString("HH:mm"),
                        tpNF = "1",
                        refNF = nota.ChaveDeAcesso,
                        ambienteEmi = empresa.IsAmbienteDeProducaoNFSe ? "1" : "2",
                        dCompet = nota.DataDeReferencia ?? nota.DataDeEmissao,
                        dCompetSpecified = true,
                        cLocPrestacao = nota.CodigoDoIbgeDoMunicipioDePrestacao,
                        cPaisPrestacao = PaisVO.Brasil.CodigoRfb
                    },
                    prest = new prest
                    {
                        CNPJ = nota.CnpjDaEmpresa.DesformataCnpjCpf().PadLeft(14, '0'),
                        xNome = empresa.RazaoSocial,
                        xFant = empresa.Nome,
                        IM = nota.InscricaoMunicipalDaEmpresaApenasNumeros,
                        xEmail = empresa.Email.Truncate(50),
                        end = new end
                        {
                            xLgr = empresa.EnderecoDaSede.Logradouro,
                            nro = empresa.EnderecoDaSede.Numero.Truncate(6),
                            xCpl = empresa.EnderecoDaSede.Complemento,
                            xBairro = empresa.EnderecoDaSede.Bairro,
                            cMun = empresa.EnderecoDaSede.CodigoIbgeDoMunicipio,
                            xMun = empresa.EnderecoDaSede.NomeDoMunicipio.Truncate(60),
                            UF = obtemTUf(empresa.EnderecoDaSede.SiglaDoEstado),
                            CEP =  empresa.EnderecoDaSede.Cep.RemoveNonNumericChars(),
                            cPais = PaisVO.Brasil.CodigoRfb.PadLeft(5, '0'),
                            xPais = PaisVO.Brasil.Nome
                        },
                        fone = string.Concat("55", empresa.Telefone.RemoveNonNumericChars().PadLeft(12, '0')),
                        regimeTrib = empresa.IsOptanteSimplesNacional ? "1" : "3"
                    },
                    TomS = new TomS
                    {
                        Item = nota.CnpjCpfDoCliente.DesformataCnpjCpf(),
                        ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.CNPJ : ItemChoiceType.CPF,
                        xNome = nota.NomeDoCliente,
                        ender = new ender
                        {
                            xLgr = nota.EnderecoDoCliente,
                            nro = nota.NumeroDoEnderecoDoCliente.Truncate(6),
                            xCpl = nota.ComplementoDoEnderecoDoCliente,
                            xBairro = nota.BairroDoCliente,
                            cMun = nota.CodigoDoIbgeDoMunicipioDoCliente,
                            xMun = nota.MunicipioDoCliente.Truncate(60),
                            UF = obtemTUf(nota.EstadoDoCliente),
                            UFSpecified = true,
                            CEP = string.IsNullOrWhiteSpace(nota.CepDoCliente) ? "00000000" : nota.CepDoCliente.RemoveNonNumericChars(),
                            cPais = PaisVO.Brasil.CodigoRfb.PadLeft(5, '0'),
                            xPais = PaisVO.Brasil.Nome
                        },
                        xEmail = nota.EmailDoCliente.Truncate(120),
                        IM = nota.InscricaoMunicipalDoCliente.RemoveNonNumericChars(),
                        IE = nota.InscricaoEstadualDoCliente.RemoveNonNumericChars()
                    },
                    det = new[] {
                        new det {
                            // The single item covers the whole nota. Amounts use InvariantCulture
                            // so the decimal separator is always '.'. vServ subtracts only the
                            // unconditional discount. Simples Nacional companies send "0.00" for
                            // the item's ISS base, rate and value, while total.ISS still carries
                            // the ISS figures. pRetIR is "0.00" whenever no IR is retained.
                            // tpRetPisCofins is Item1 when PIS plus COFINS retained is above zero.
                            // In totals, vtNF adds the reimbursements' ValorLiquido, while vtLiq
                            // adds ValorDoReembolso and subtracts ValorImpostosRetidos. Worked
                            // example: total 1000, discount 100, reimbursements 50 and retained 30
                            // give vServ 900, vtNF 950 and vtLiq 920.
                            nItem = "1",
                            serv = new serv {
                                cServ = nota.CodigoNacionalDoServico,
                                cLCServ = nota.CodigoDoServicoISS.Replace(".", ""),
                                xServ = (string.IsNullOrWhiteSpace(nota.DescricaoResumida)
                                    ? ($"{nota.CodigoDoServicoISS.Replace(".", "")} - {nota.DescricaoDoServicoISS}")
                                    : nota.DescricaoResumida),
                                localTributacao = nota.CodigoDoIbgeDoMunicipioDePrestacao,
                                uTrib = "UN",
                                qTrib = "1.00",
                                vUnit = nota.ValorTotalDosServicos.ToString(CultureInfo.InvariantCulture),
                                vServ = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado).ToString(CultureInfo.InvariantCulture),
                                vDesc = nota.ValorDescontoIncondicionado.ToString(CultureInfo.InvariantCulture),
                                vRed = nota.ValorDeducoes.ToString(CultureInfo.InvariantCulture),
                                vBCISS = empresa.IsOptanteSimplesNacional ? "0.00" : (ISS?.BaseDeCalculoDoImposto ?? 0).ToString(CultureInfo.InvariantCulture),
                                pISS = empresa.IsOptanteSimplesNacional ? "0.00" : (ISS?.Aliquota ?? 0).ToString(CultureInfo.InvariantCulture),
                                vISS = empresa.IsOptanteSimplesNacional ? "0.00" : (ISS?.ValorDevido ?? 0).ToString(CultureInfo.InvariantCulture),
                                vBCINSS = (INSS?.BaseDeCalculoDoImposto ?? 0).ToString(CultureInfo.InvariantCulture),
                                pRetINSS = (INSS?.PercentagemRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                vRetINSS = (INSS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                                vBCRetIR = (IRPJ?.BaseDeCalculoDaRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                pRetIR = (IRPJ?.ValorRetido ?? 0) == 0 ? "0.00" : IRPJ.PercentagemRetencao.ToString(CultureInfo.InvariantCulture),
                                vRetIR = (IRPJ?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                                vBCCOFINS = (COFINS?.BaseDeCalculoDaRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                pRetCOFINS = (COFINS?.PercentagemRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                vRetCOFINS = (COFINS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                                vBCCSLL = (CSLL?.BaseDeCalculoDaRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                pRetCSLL = (CSLL?.PercentagemRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                vRetCSLL = (CSLL?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                                vBCPISPASEP = (PIS?.BaseDeCalculoDaRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                pRetPISPASEP = (PIS?.PercentagemRetencao ?? 0).ToString(CultureInfo.InvariantCulture),
                                vRetPISPASEP = (PIS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                                CSTPisCofins = TSTipoCST.Item00,
                                CSTPisCofinsSpecified = true,
                                tpRetPisCofins = (((PIS?.ValorRetido ?? 0) + (COFINS?.ValorRetido ?? 0)) > 0) ? TSTipoRetPISCofins.Item1 : TSTipoRetPISCofins.Item0,
                                tpRetPisCofinsSpecified = true,
                                cNBS = nota.CodigoServicoNbs.RemoveNonNumericChars()
                            }
                        }
                    },
                    total = new total
                    {
                        vServ = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado).ToString(CultureInfo.InvariantCulture),
                        vDesc = nota.ValorDescontoIncondicionado.ToString(CultureInfo.InvariantCulture),
                        vtNF = (nota.Reembolsos.Sum(r => r.ValorLiquido) + nota.ValorTotalDosServicos -
                                nota.ValorDescontoIncondicionado).ToString(CultureInfo.InvariantCulture),
                        vtLiq = ((nota.ValorDoReembolso)
                                 + nota.ValorTotalDosServicos
                                 - nota.ValorDescontoIncondicionado
                                 - nota.ValorImpostosRetidos)
                                .ToString(CultureInfo.InvariantCulture),
                        vReemb = nota.Reembolsos.Sum(r => r.ValorDoReembolso)
                                 .ToString(CultureInfo.InvariantCulture),
                        Ret = new Ret
                        {
                            vRetCOFINS = (COFINS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                            vRetCSLL = (CSLL?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                            vRetINSS = (INSS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),                      
                            vRetIR = (IRPJ?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture),
                            vRetPISPASEP = (PIS?.ValorRetido ?? 0).ToString(CultureInfo.InvariantCulture)
                        },                        
                        ISS = new WebserviceClients.NFSeCampoBom.ISS {
                            vBCISS = (ISS?.BaseDeCalculoDoImposto ?? 0).ToString(CultureInfo.InvariantCulture),
                            vISS = (ISS?.ValorDevido ?? 0).ToString(CultureInfo.InvariantCulture)
                        }
                    },
                    infAdicLT = nota.CodigoDoIbgeDoMunicipioDePrestacao,
                    infAdic = SegmentaDiscriminacaoDoServicos().ToArray()
                }
            };


            // Read once per build. When on, the legacy reembolso list is dropped and
            // reimbursements go only into IBSCBS.gReeRepRes.
            var ibsCbsHabilitado = ParametroDeSistemaCache.ValorDeParametroAsBool("IBS_CBS_HABILITADO_NFSE");
            
            if (!nota.Reembolsos.Any() || ibsCbsHabilitado )
                nfse.infNFSe.reembolso = null;
            else
            {
                // Legacy entries are numbered from 1. Their dates fall back to the nota's
                // reference or emission date. vRepasseTerceiros is always "0.00", and tipoChaveDFe
                // is marked specified only when DFeNacional is present.
                nfse.infNFSe.reembolso = new reembolso[nota.Reembolsos.Count];

                for (var i = 0; i < nota.Reembolsos.Count; i++)
                {
                    var reembolso = nota.Reembolsos[i];

                    nfse.infNFSe.reembolso[i] = new WebserviceClients.NFSeCampoBom.reembolso
                    {
                        descricao = reembolso.Descricao.Trim(),
                        nItem = (i + 1).ToString(),
                        vTotal = reembolso.ValorDoReembolso.ToString(CultureInfo.InvariantCulture),
                        vDesc = reembolso.ValorDoDesconto.ToString(CultureInfo.InvariantCulture),
                        vRepasseTerceiros = "0.00",
                        vLiq = reembolso.ValorLiquido.ToString(CultureInfo.InvariantCulture),
                        cMunDocFiscal = reembolso.OutroDocFiscal?.CMunDocFiscal,
                        chaveDFe = reembolso.DFeNacional?.ChaveDFe,
                        codigoReembolso = reembolso.TipoDeReembolso.ToString(),
                        dCompetencia = reembolso.DataDeCompetenciaDoDocumento ?? nota.DataDeReferencia ?? nota.DataDeEmissao,
                        dEmissao = reembolso.DataDeEmissaoDoDocumento ?? nota.DataDeEmissao,
                        dCompetenciaSpecified = true,
                        dEmissaoSpecified = true,
                        fornecedorCNPJ = reembolso.Fornecedor?.Cnpj,
                        fornecedorNome = reembolso.Fornecedor?.Nome?.Trim(),
                        tipoChaveDFe = MapeiaTipoChaveDFe(reembolso.DFeNacional?.TipoChaveDFe ?? 0),
                        tipoChaveDFeSpecified = reembolso.DFeNacional != null,
                        tipoReeRepRes = MapeiaTipoDeReembolso(reembolso.TipoDeReembolso),
                        tipoReeRepResSpecified = true,
                        xTipoChaveDFe = reembolso.DFeNacional?.TipoChaveDFe.ToString()
                    };
                }
            }

            // The IBS/CBS block is attached to det[0], the only item. valores is null when the
            // nota has no IbsCbs data. gTribRegular appears only with regular taxation, and gDif
            // only when CBS has a deferral; the UF and municipal percentages inside gDif may still
            // be null. tpEnteGov is marked specified only when the mapping returns a value.
            if (ibsCbsHabilitado)
            {
                var ibsCbsNota = nota.IbsCbsIs?.IbsCbs;

                nfse.infNFSe.det[0].IBSCBS = new TCRTCInfoIBSCBS
                {
                    finNFSe = TSRTCFinNFSe.Item0,
                    indFinal = TSRTCIndFinal.Item0,
                    cIndOp = nota.ServicoNbs?.IndOp,
                    tpOper = TSRTCTpOper.Item0,
                    tpOperSpecified = true,
                    tpEnteGov = MapeiaTpEnteGov(nota.TpEnteGov) ?? default,
                    tpEnteGovSpecified = MapeiaTpEnteGov(nota.TpEnteGov) != null,
                    indDest = TSRTCIndDest.Item0,
                    dest = new TCRTCInfoDest
                    {
                        ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType2.CNPJ : ItemChoiceType2.CPF,
                        Item = nota.ClientePessoaJuridica ? nota.CnpjDoCliente : nota.CpfDoCliente,
                        xNome = nota.NomeDoCliente,
                        end = new TCEndereco
                        {
                            Item = new TCEnderNac
                            {
                                CEP = string.IsNullOrWhiteSpace(nota.CepDoCliente) ? "00000000" : nota.CepDoCliente.RemoveNonNumericChars(),
                                cMun = nota.CodigoDoIbgeDoMunicipioDoCliente
                            },
                            xLgr = nota.EnderecoDoCliente,
                            nro = nota.NumeroDoEnderecoDoCliente,
                            xCpl = nota.ComplementoDoEnderecoDoCliente,
                            xBairro = nota.BairroDoCliente
                        }
                    },
                    valores = ibsCbsNota != null
                        ? new TCRTCInfoValoresIBSCBS
                        {
                            trib = new TCRTCInfoTributosIBSCBS
                            {
                                gIBSCBS = new TCRTCInfoTributosSitClas
                                {
                                    CST = ibsCbsNota.SituacaoTributaria.Cst,
                                    cClassTrib = ibsCbsNota.ClasseTributaria.Codigo,
                                    cCredPres = ibsCbsNota.CreditoPresumidoOperacao?.Codigo,
                                    gTribRegular = ibsCbsNota.IbsCbsRegimeGeral.TributacaoRegular != null
                                        ? new TCRTCInfoTributosTribRegular
                                        {
                                            CSTReg = obtemCst(ibsCbsNota.IbsCbsRegimeGeral.TributacaoRegular.IdSituacaoTributaria ?? default),
                                            cClassTribReg = obtemClassTrib(ibsCbsNota.IbsCbsRegimeGeral.TributacaoRegular.IdClasseTributaria ?? default)
                                        }
                                        : null,
                                    gDif = ibsCbsNota.IbsCbsRegimeGeral.Cbs.Diferido != null
                                        ? new TCRTCInfoTributosDif
                                        {
                                            pDifUF = ibsCbsNota.IbsCbsRegimeGeral.IbsDaUF.Diferido?.PercDiferimento.ToString(CultureInfo.InvariantCulture),
                                            pDifMun = ibsCbsNota.IbsCbsRegimeGeral.IbsDoMunicipio.Diferido?.PercDiferimento.ToString(CultureInfo.InvariantCulture),
                                            pDifCBS = ibsCbsNota.IbsCbsRegimeGeral.Cbs.Diferido?.PercDiferimento.ToString(CultureInfo.InvariantCulture)
                                        }
                                        : null
                                }
                            }
                        }
                        : null
                };

                // The ??= creates valores even without IbsCbs data, so reimbursements are still
                // reported. Null document dates format to an empty string. For the supplier, Cnpj
                // takes priority and Cpf is the fallback with the CPF tag.
                if (nota.Reembolsos.Any())
                {
                    nfse.infNFSe.det[0].IBSCBS.valores ??= new TCRTCInfoValoresIBSCBS();
                    nfse.infNFSe.det[0].IBSCBS.valores.gReeRepRes = new TCRTCListaDoc[nota.Reembolsos.Count];

                    for (var k = 0; k < nota.Reembolsos.Count; k++)
                    {
                        var reembolso = nota.Reembolsos[k];

                        nfse.infNFSe.det[0].IBSCBS.valores.gReeRepRes[k] = new TCRTCListaDoc
                        {
                            Item = MapeiaTipoDeDocumentoReembolso(reembolso),
                            fornec = reembolso.Fornecedor != null ? new TCRTCListaDocFornec
                            {
                                Item = reembolso.Fornecedor.Cnpj ?? reembolso.Fornecedor.Cpf,
                                ItemElementName = reembolso.Fornecedor.Cnpj != null
                                    ? ItemChoiceType3.CNPJ
                                    : ItemChoiceType3.CPF,
                                xNome = reembolso.Fornecedor.Nome
                            } : null,
                            dtEmiDoc = String.Format("{0:yyyy-MM-dd}", reembolso.DataDeEmissaoDoDocumento),
                            dtCompDoc = String.Format("{0:yyyy-MM-dd}", reembolso.DataDeCompetenciaDoDocumento),
                            tpReeRepRes = MapeiaTipoDeReembolso(reembolso.TipoDeReembolso),
                            xTpReeRepRes = reembolso.Descricao,
                            vlrReeRepRes = reembolso.ValorDoReembolso.ToString(CultureInfo.InvariantCulture)
                        };
                    }
                }
            }
            return nfse;

            // Codes 1 to 4 map to Item0 through Item3. Any other value, or null, gives null so the
            // element is marked unspecified.
            TSRTCTpEnteGov? MapeiaTpEnteGov(int? tpEnteGov)
            {
                return tpEnteGov switch
                {
                    1 => TSRTCTpEnteGov.Item0,
                    2 => TSRTCTpEnteGov.Item1,
                    3 => TSRTCTpEnteGov.Item2,
                    4 => TSRTCTpEnteGov.Item3,
                    _ => null
                };            
            }

            // Precedence is DFeNacional, then OutroDocFiscal, then OutroDocNaoFiscal. Returns null
            // when none is set.
            object MapeiaTipoDeDocumentoReembolso(NotaFiscalDeServicosDTO.Reembolso reembolso)
            {
                if (reembolso.DFeNacional != null)
                    return new TCRTCListaDocDFe
                    {
                        chaveDFe = reembolso.DFeNacional.ChaveDFe,
                        tipoChaveDFe = MapeiaTipoChaveDFe(reembolso.DFeNacional.TipoChaveDFe)
                    };
                if (reembolso.OutroDocFiscal != null)
                    return new TCRTCListaDocFiscalOutro
                    {
                        cMunDocFiscal = reembolso.OutroDocFiscal.CMunDocFiscal,
                        nDocFiscal = reembolso.OutroDocFiscal.NDocFiscal,
                        xDocFiscal = reembolso.OutroDocFiscal.XDocFiscal
                    };
                if (reembolso.OutroDocNaoFiscal != null)
                    return new TCRTCListaDocOutro
                    {
                        nDoc = reembolso.OutroDocNaoFiscal.NDoc,
                        xDoc = reembolso.OutroDocNaoFiscal.XDoc
                    };
                return null;
            }

            // The NFSe, NFe and CTe codes map to Item0 through Item2. Any other code, including
            // the 0 passed when there is no DFe, falls to Item3.
            TSRTCTipoChaveDFe MapeiaTipoChaveDFe(int tipoChaveDFe)
            {
                if (tipoChaveDFe == TipoDeChaveDFeParaReembolsoVO.NFSe.Codigo) return TSRTCTipoChaveDFe.Item0;
                if (tipoChaveDFe == TipoDeChaveDFeParaReembolsoVO.NFe.Codigo) return TSRTCTipoChaveDFe.Item1;
                if (tipoChaveDFe == TipoDeChaveDFeParaReembolsoVO.CTe.Codigo) return TSRTCTipoChaveDFe.Item2;
                return TSRTCTipoChaveDFe.Item3;
            }

            // Codes 1 to 4 map to Item0 through Item3, and anything else becomes Item9.
            TSRTCTpReeRepRes MapeiaTipoDeReembolso(int tipoDeReembolso)
            {
                return tipoDeReembolso switch
                {
                    1 => TSRTCTpReeRepRes.Item0,
                    2 => TSRTCTpReeRepRes.Item1,
                    3 => TSRTCTpReeRepRes.Item2,
                    4 => TSRTCTpReeRepRes.Item3,
                    _ => TSRTCTpReeRepRes.Item9
                };
            }

            // Mutates the nota before splitting. Splitting on '\r' and '\n' separately leaves an
            // empty entry between each CRLF pair, and every entry, empty ones included, is passed
            // to ToIEnumerable(255).
            IEnumerable<string> SegmentaDiscriminacaoDoServicos()
            {
                nota.DiscriminacaoDosServicos = nota.DiscriminacaoDosServicos + "\r\n" + nota.TextoCargaTributaria + "\r\n";
                var quebrasDeLinha = nota.DiscriminacaoDosServicos.Split(new[] { '\r', '\n' });
                var discriminacaoDosServicosSegmentada = new List<string>();

                foreach (var str in quebrasDeLinha)
                    discriminacaoDosServicosSegmentada.AddRange(str.ToIEnumerable(255));

                return discriminacaoDosServicosSegmentada;
            }

            // Looks the id up in CacheLocal and returns null when it is not cached. A missing id
            // arrives here as 0.
            string obtemCst(int idSituacaoTributaria)
            {
                return CacheLocal.SituacoesTributarias.FirstOrDefault(s => s.Id == idSituacaoTributaria)?.Cst;
            }

            string obtemClassTrib(int idClasseTributaria)
            {
                return CacheLocal.ClassesTributarias.FirstOrDefault(s => s.Id == idClasseTributaria)?.Codigo;
            }
        }

    }
}
