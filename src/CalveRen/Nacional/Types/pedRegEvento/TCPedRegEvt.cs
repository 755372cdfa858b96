// Types of the national NFS-e layout (SEFIN Nacional): the request to register an event.
using System.Xml.Serialization;

namespace CalveRen.Nacional.Types.pedRegEvento
{
    /// <summary>
    /// Root pedRegEvento element, with versao as an attribute and the content inside infPedReg.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("pedRegEvento", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class TCPedRegEvt
    {
        public TCInfPedReg infPedReg { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfPedReg
    {
        /// <summary>
        /// Every field is a string, filled already formatted. Id is an attribute, and the rest are
        /// child elements.
        /// </summary>
        public string tpAmb { get; set; }
        public string verAplic { get; set; }
        public string dhEvento { get; set; }
        public string CNPJAutor { get; set; }
        public string chNFSe { get; set; }
        public string nPedRegEvento { get; set; }
        /// <summary>
        /// The element name e101101 carries the event code, so this class represents only the
        /// cancellation event.
        /// </summary>
        public TCE101101 e101101 { get; set; }
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCE101101
    {
        /// <summary>
        /// Description, reason code and free-text reason of the cancellation.
        /// </summary>
        public string xDesc { get; set; }
        public string cMotivo { get; set; }
        public string xMotivo { get; set; }
    }
}
