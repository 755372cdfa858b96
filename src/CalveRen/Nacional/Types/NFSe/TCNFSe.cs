// Types of the national NFS-e layout (SEFIN Nacional): the NFS-e.
using System.Xml.Serialization;
using CalveRen.Nacional.Types.DPS;

namespace CalveRen.Nacional.Types.NFSe
{
    /// <summary>
    /// Root NFSe element. infNFSe holds the note number and, as its DPS child, the same TCDPS type
    /// the request uses, so both share one element shape and namespace.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("NFSe", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class TCNFSe
    {
        public TCInfNFSe infNFSe { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfNFSe
    {
        public string nNFSe { get; set; }
        public TCDPS DPS { get; set; }
        /// <summary>
        /// Id is an attribute of infNFSe.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }
    }
}
