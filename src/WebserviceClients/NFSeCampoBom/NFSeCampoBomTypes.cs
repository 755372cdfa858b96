// Types of the GIF NFS-e layout (Campo Bom), in the namespace that NFSeGifSerializer gives them.
using System;
using System.Xml.Serialization;

namespace WebserviceClients.NFSeCampoBom
{
    /// <summary>
    /// The root of a lot submission; with no XmlRoot attribute, the serializer names the root
    /// element envioLote after the class.
    /// </summary>
    public class envioLote
    {
        /// <summary>
        /// Strings are written exactly as given, so callers format amounts and dates themselves; a
        /// null string element is left out rather than written empty.
        /// </summary>
        public string CNPJ { get; set; }
        public string dhTrans { get; set; }
        /// <summary>
        /// XmlElement on an array writes one NFSe element per item directly inside envioLote, with
        /// no wrapping list element; a null or empty array writes none.
        /// </summary>
        [XmlElement("NFSe")]
        public NFSe[] NFSe { get; set; }
        /// <summary>
        /// Written as an attribute of envioLote; a null value leaves the attribute out.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class NFSe
    {
        public infNFSe infNFSe { get; set; }
    }

    public class infNFSe
    {
        public Id Id { get; set; }
        public prest prest { get; set; }
        public TomS TomS { get; set; }
        /// <summary>
        /// Like NFSe in envioLote, det and reembolso repeat inline, one element per array item, in
        /// array order.
        /// </summary>
        [XmlElement("det")]
        public det[] det { get; set; }
        public total total { get; set; }
        [XmlElement("reembolso")]
        public reembolso[] reembolso { get; set; }
        public string infAdicLT { get; set; }
        /// <summary>
        /// Each string in the array becomes its own infAdic element.
        /// </summary>
        [XmlElement("infAdic")]
        public string[] infAdic { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class Id
    {
        public string cNFSe { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nNFSe { get; set; }
        /// <summary>
        /// DataType date writes only the calendar date as yyyy-MM-dd and drops the time. dEmi has
        /// no Specified flag, so an unset value is still written as 0001-01-01.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime dEmi { get; set; }
        public string hEmi { get; set; }
        public string tpNF { get; set; }
        public string refNF { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime dCompet { get; set; }
        /// <summary>
        /// The serializer pairs this flag with dCompet by name: dCompet is written only when the
        /// flag is true, and on reading, the flag is set when the element was present.
        /// </summary>
        [XmlIgnore]
        public bool dCompetSpecified { get; set; }
        public string ambienteEmi { get; set; }
        public string cLocPrestacao { get; set; }
        public string cPaisPrestacao { get; set; }
    }

    public class prest
    {
        public string CNPJ { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public string IM { get; set; }
        public string xEmail { get; set; }
        public end end { get; set; }
        public string fone { get; set; }
        public string regimeTrib { get; set; }
    }

    public class end
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        /// <summary>
        /// Enums are written by member name, so TUf.PR is written as PR; this field is a value type
        /// with no Specified flag, so it is always written and defaults to AC.
        /// </summary>
        public TUf UF { get; set; }
        public string CEP { get; set; }
        public string cPais { get; set; }
        public string xPais { get; set; }
    }

    public class TomS
    {
        /// <summary>
        /// One string written as either a CNPJ or a CPF element, chosen by ItemElementName. Setting
        /// only Item writes CNPJ, the enum's first and default member. Item set to the digits with
        /// ItemElementName set to CPF writes a single CPF element.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string xNome { get; set; }
        public ender ender { get; set; }
        public string xEmail { get; set; }
    }

    /// <summary>
    /// Only steers the choice above; IncludeInSchema false keeps the enum out of a generated
    /// schema.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }

    public class ender
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public TUf UF { get; set; }
        /// <summary>
        /// Unlike end.UF, this UF is left out while UFSpecified stays false.
        /// </summary>
        [XmlIgnore]
        public bool UFSpecified { get; set; }
        public string CEP { get; set; }
        public string cPais { get; set; }
        public string xPais { get; set; }
    }

    public enum TUf
    {
        AC,
        AL,
        AM,
        AP,
        BA,
        CE,
        DF,
        ES,
        GO,
        MA,
        MG,
        MS,
        MT,
        PA,
        PB,
        PE,
        PI,
        PR,
        RJ,
        RN,
        RO,
        RR,
        RS,
        SC,
        SE,
        SP,
        TO,
        EX
    }

    public class det
    {
        public string nItem { get; set; }
        public serv serv { get; set; }
        /// <summary>
        /// Written under the element name IBSCBS, not the class name.
        /// </summary>
        public TCRTCInfoIBSCBS IBSCBS { get; set; }
    }

    public class serv
    {
        public string cServ { get; set; }
        public string cLCServ { get; set; }
        public string xServ { get; set; }
        public string localTributacao { get; set; }
        public string uTrib { get; set; }
        public string qTrib { get; set; }
        public string vUnit { get; set; }
        public string vServ { get; set; }
        public string vDesc { get; set; }
        public string vRed { get; set; }
        public string vBCISS { get; set; }
        public string pISS { get; set; }
        public string vISS { get; set; }
        public string vBCINSS { get; set; }
        public string pRetINSS { get; set; }
        public string vRetINSS { get; set; }
        public string vBCRetIR { get; set; }
        public string pRetIR { get; set; }
        public string vRetIR { get; set; }
        public string vBCCOFINS { get; set; }
        public string pRetCOFINS { get; set; }
        public string vRetCOFINS { get; set; }
        public string vBCCSLL { get; set; }
        public string pRetCSLL { get; set; }
        public string vRetCSLL { get; set; }
        public string vBCPISPASEP { get; set; }
        public string pRetPISPASEP { get; set; }
        public string vRetPISPASEP { get; set; }
        /// <summary>
        /// A single-member enum can only write one code, here 00; keeping CSTPisCofinsSpecified
        /// false is the only way to leave the element out.
        /// </summary>
        public TSTipoCST CSTPisCofins { get; set; }
        [XmlIgnore]
        public bool CSTPisCofinsSpecified { get; set; }
        /// <summary>
        /// Written as 0 or 1 through XmlEnum, and only when tpRetPisCofinsSpecified is true.
        /// </summary>
        public TSTipoRetPISCofins tpRetPisCofins { get; set; }
        [XmlIgnore]
        public bool tpRetPisCofinsSpecified { get; set; }
        public string cNBS { get; set; }
    }

    public enum TSTipoCST
    {
        /// <summary>
        /// XmlEnum replaces the member name with the text written to and read from the XML; reading
        /// a text that matches no member throws.
        /// </summary>
        [XmlEnum("00")]
        Item00
    }

    public enum TSTipoRetPISCofins
    {
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1
    }

    public class total
    {
        public string vServ { get; set; }
        public string vDesc { get; set; }
        public string vtNF { get; set; }
        public string vtLiq { get; set; }
        public string vReemb { get; set; }
        /// <summary>
        /// Nested groups; leaving Ret or ISS null leaves out the whole group.
        /// </summary>
        public Ret Ret { get; set; }
        public ISS ISS { get; set; }
    }

    public class Ret
    {
        public string vRetIR { get; set; }
        public string vRetPISPASEP { get; set; }
        public string vRetCOFINS { get; set; }
        public string vRetCSLL { get; set; }
        public string vRetINSS { get; set; }
    }

    public class ISS
    {
        public string vBCISS { get; set; }
        public string vISS { get; set; }
    }

    public class reembolso
    {
        public string nItem { get; set; }
        public string codigoReembolso { get; set; }
        /// <summary>
        /// Each enum and date field in reembolso is optional, gated by its own Specified flag.
        /// </summary>
        public TSRTCTpReeRepRes tipoReeRepRes { get; set; }
        [XmlIgnore]
        public bool tipoReeRepResSpecified { get; set; }
        public string descricao { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime dEmissao { get; set; }
        [XmlIgnore]
        public bool dEmissaoSpecified { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime dCompetencia { get; set; }
        [XmlIgnore]
        public bool dCompetenciaSpecified { get; set; }
        public TSRTCTipoChaveDFe tipoChaveDFe { get; set; }
        [XmlIgnore]
        public bool tipoChaveDFeSpecified { get; set; }
        public string xTipoChaveDFe { get; set; }
        public string chaveDFe { get; set; }
        public string cMunDocFiscal { get; set; }
        public string fornecedorCNPJ { get; set; }
        public string fornecedorNome { get; set; }
        public string vTotal { get; set; }
        public string vDesc { get; set; }
        public string vRepasseTerceiros { get; set; }
        public string vLiq { get; set; }
    }

    /// <summary>
    /// finNFSe, indFinal and indDest use single-member enums with no Specified flag, so each is
    /// always written as 0; tpOper and tpEnteGov can be left out.
    /// </summary>
    public class TCRTCInfoIBSCBS
    {
        public TSRTCFinNFSe finNFSe { get; set; }
        public TSRTCIndFinal indFinal { get; set; }
        public string cIndOp { get; set; }
        public TSRTCTpOper tpOper { get; set; }
        [XmlIgnore]
        public bool tpOperSpecified { get; set; }
        /// <summary>
        /// Codes 0 to 3, picked by member: Item2 writes 2.
        /// </summary>
        public TSRTCTpEnteGov tpEnteGov { get; set; }
        [XmlIgnore]
        public bool tpEnteGovSpecified { get; set; }
        public TSRTCIndDest indDest { get; set; }
        public TCRTCInfoDest dest { get; set; }
        public TCRTCInfoValoresIBSCBS valores { get; set; }
    }

    public enum TSRTCFinNFSe
    {
        [XmlEnum("0")]
        Item0
    }

    public enum TSRTCIndFinal
    {
        [XmlEnum("0")]
        Item0
    }

    public enum TSRTCTpOper
    {
        [XmlEnum("0")]
        Item0
    }

    public enum TSRTCTpEnteGov
    {
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3
    }

    public enum TSRTCIndDest
    {
        [XmlEnum("0")]
        Item0
    }

    public enum TSRTCTipoChaveDFe
    {
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3
    }

    /// <summary>
    /// Allows codes 0 to 3 and 9 only; casting an int such as 5 to this enum makes serialization
    /// fail.
    /// </summary>
    public enum TSRTCTpReeRepRes
    {
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3,
        [XmlEnum("9")]
        Item9
    }

    public class TCRTCInfoDest
    {
        /// <summary>
        /// The same CNPJ or CPF choice as in TomS, driven here by ItemChoiceType2.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType2 ItemElementName { get; set; }
        public string xNome { get; set; }
        public TCEndereco end { get; set; }
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType2
    {
        CNPJ,
        CPF
    }

    public class TCEndereco
    {
        /// <summary>
        /// The only allowed type is TCEnderNac, written as endNac; assigning any other object here
        /// makes serialization fail.
        /// </summary>
        [XmlElement("endNac", typeof(TCEnderNac))]
        public object Item { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    public class TCEnderNac
    {
        public string cMun { get; set; }
        public string CEP { get; set; }
    }

    public class TCRTCInfoValoresIBSCBS
    {
        /// <summary>
        /// One gReeRepRes element per array item, written inline.
        /// </summary>
        [XmlElement("gReeRepRes")]
        public TCRTCListaDoc[] gReeRepRes { get; set; }
        public TCRTCInfoTributosIBSCBS trib { get; set; }
    }

    public class TCRTCListaDoc
    {
        /// <summary>
        /// The element name follows the runtime type of Item. TCRTCListaDocDFe writes dFeNacional,
        /// TCRTCListaDocFiscalOutro writes docFiscalOutro and TCRTCListaDocOutro writes docOutro,
        /// so no choice enum is needed.
        /// </summary>
        [XmlElement("dFeNacional", typeof(TCRTCListaDocDFe))]
        [XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro))]
        [XmlElement("docOutro", typeof(TCRTCListaDocOutro))]
        public object Item { get; set; }
        public TCRTCListaDocFornec fornec { get; set; }
        /// <summary>
        /// Unlike the date-typed fields of reembolso, these dates are plain strings, so the caller
        /// sets their text format.
        /// </summary>
        public string dtEmiDoc { get; set; }
        public string dtCompDoc { get; set; }
        /// <summary>
        /// No Specified flag, so this is always written, as 0 by default.
        /// </summary>
        public TSRTCTpReeRepRes tpReeRepRes { get; set; }
        public string xTpReeRepRes { get; set; }
        public string vlrReeRepRes { get; set; }
    }

    public class TCRTCListaDocDFe
    {
        public TSRTCTipoChaveDFe tipoChaveDFe { get; set; }
        public string chaveDFe { get; set; }
    }

    public class TCRTCListaDocFiscalOutro
    {
        public string cMunDocFiscal { get; set; }
        public string nDocFiscal { get; set; }
        public string xDocFiscal { get; set; }
    }

    public class TCRTCListaDocOutro
    {
        public string nDoc { get; set; }
        public string xDoc { get; set; }
    }

    public class TCRTCListaDocFornec
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType3 ItemElementName { get; set; }
        public string xNome { get; set; }
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType3
    {
        CNPJ,
        CPF
    }

    /// <summary>
    /// A nested chain from trib through gIBSCBS down to gTribRegular and gDif; a null at any level
    /// leaves out everything below it.
    /// </summary>
    public class TCRTCInfoTributosIBSCBS
    {
        public TCRTCInfoTributosSitClas gIBSCBS { get; set; }
    }

    public class TCRTCInfoTributosSitClas
    {
        public string CST { get; set; }
        public string cClassTrib { get; set; }
        public string cCredPres { get; set; }
        public TCRTCInfoTributosTribRegular gTribRegular { get; set; }
        public TCRTCInfoTributosDif gDif { get; set; }
    }

    public class TCRTCInfoTributosTribRegular
    {
        public string CSTReg { get; set; }
        public string cClassTribReg { get; set; }
    }

    public class TCRTCInfoTributosDif
    {
        /// <summary>
        /// Percentages held as strings, so their decimal format is whatever the caller puts in.
        /// </summary>
        public string pDifUF { get; set; }
        public string pDifMun { get; set; }
        public string pDifCBS { get; set; }
    }

    /// <summary>
    /// Reply type that wraps confirmaLote; any element missing from a reply leaves its string null
    /// after reading.
    /// </summary>
    public class enviarLoteNotasResponse
    {
        public confirmaLote confirmaLote { get; set; }
    }

    public class confirmaLote
    {
        public string sit { get; set; }
        public string mot { get; set; }
        public string cLote { get; set; }
        public string dhRecbto { get; set; }
    }

    public class pedidoStatusLote
    {
        public string CNPJ { get; set; }
        public string cLote { get; set; }
        public string sit { get; set; }
        /// <summary>
        /// As in the other request types, versao is written as an attribute of the root element.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class resultadoLote
    {
        [XmlElement("NFSe")]
        public resultadoLoteNFSe[] NFSe { get; set; }
    }

    public class resultadoLoteNFSe
    {
        public string chvAcessoNFSe { get; set; }
        public string sit { get; set; }
        public string numeroNotaNacional { get; set; }
        /// <summary>
        /// XmlArrayItem keeps a wrapping motivos element with one mot child per string.
        /// </summary>
        [XmlArrayItem("mot")]
        public string[] motivos { get; set; }
    }

    public class pedCancelaNFSe
    {
        public string CNPJ { get; set; }
        public string chvAcessoNFSe { get; set; }
        public string motivo { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class resCancelaNFSe
    {
        public string sit { get; set; }
        public string mot { get; set; }
    }

    public class pedidoNFSePDF
    {
        public string CNPJ { get; set; }
        public string notaInicial { get; set; }
        public string notaFinal { get; set; }
        public string serieNotaFiscal { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class resPedidoLoteNFSePDF
    {
        public string sit { get; set; }
        public string mot { get; set; }
        /// <summary>
        /// Held as text; these types do not decode its content.
        /// </summary>
        public string NFSePDF { get; set; }
    }
}
