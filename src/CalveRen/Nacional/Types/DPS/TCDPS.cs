// Types of the national NFS-e layout (SEFIN Nacional): the DPS.
using System.Xml.Serialization;

namespace CalveRen.Nacional.Types.DPS
{
    /// <summary>
    /// Root DPS element. infDPS carries the content, and versao is written as an attribute of DPS.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("DPS", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class TCDPS
    {
        public TCInfDPS infDPS { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    /// <summary>
    /// Every value is a string, so dates, codes and amounts are written exactly as the builder
    /// formatted them. A null string or null object is left out of the XML.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfDPS
    {
        public string tpAmb { get; set; }
        public string dhEmi { get; set; }
        public string verAplic { get; set; }
        public string serie { get; set; }
        public string nDPS { get; set; }
        public string dCompet { get; set; }
        public string tpEmit { get; set; }
        public string cLocEmi { get; set; }
        public TCInfoPrestador prest { get; set; }
        public TCInfoPessoa toma { get; set; }
        public TCServ serv { get; set; }
        public TCInfoValores valores { get; set; }
        /// <summary>
        /// Written as the Id attribute of infDPS rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoPrestador
    {
        public string CNPJ { get; set; }
        public string IM { get; set; }
        public TCRegTrib regTrib { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRegTrib
    {
        public string opSimpNac { get; set; }
        public string regEspTrib { get; set; }
    }

    /// <summary>
    /// Item is written as a CNPJ or a CPF element depending on ItemElementName. If ItemElementName
    /// is never set, it keeps the enum default, CNPJ.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoPessoa
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
        public string xNome { get; set; }
        public TCEndereco end { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// Member names must match the element names in the XmlElement attributes on Item.
    /// IncludeInSchema false keeps the enum out of generated schemas.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCEndereco
    {
        public TCEnderNac endNac { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCEnderNac
    {
        public string cMun { get; set; }
        public string CEP { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCServ
    {
        public TCLocPrest locPrest { get; set; }
        public TCCServ cServ { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCLocPrest
    {
        public string cLocPrestacao { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCCServ
    {
        public string cTribNac { get; set; }
        public string xDescServ { get; set; }
        public string cNBS { get; set; }
    }

    /// <summary>
    /// vDescCondIncond may be null, and then no discount element is written.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoValores
    {
        public TCVServPrest vServPrest { get; set; }
        public TCVDescCondIncond vDescCondIncond { get; set; }
        public TCInfoTributacao trib { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCVServPrest
    {
        public string vServ { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCVDescCondIncond
    {
        public string vDescIncond { get; set; }
        public string vDescCond { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoTributacao
    {
        public TCTribMunicipal tribMun { get; set; }
        public TCTribFederal tribFed { get; set; }
        public TCTribTotal totTrib { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribMunicipal
    {
        public string tribISSQN { get; set; }
        public string pAliq { get; set; }
        public string tpRetISSQN { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribFederal
    {
        /// <summary>
        /// piscofins may be null and is then omitted. The three retained amounts below still appear
        /// whenever they hold a string.
        /// </summary>
        public TCTribOutrosPisCofins piscofins { get; set; }
        public string vRetCP { get; set; }
        public string vRetIRRF { get; set; }
        public string vRetCSLL { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribOutrosPisCofins
    {
        public string CST { get; set; }
        public string vPis { get; set; }
        public string vCofins { get; set; }
        public string tpRetPisCofins { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribTotal
    {
        /// <summary>
        /// Totals nest twice: totTrib holds vTotTrib, which holds the federal, state and municipal
        /// strings.
        /// </summary>
        public TCTribTotalMonet vTotTrib { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribTotalMonet
    {
        public string vTotTribFed { get; set; }
        public string vTotTribEst { get; set; }
        public string vTotTribMun { get; set; }
    }
}
