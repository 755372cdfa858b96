// Types of the national NFS-e layout (SEFIN Nacional): the registered event.
using System.Xml.Serialization;

namespace CalveRen.Nacional.Types.evento
{
    /// <summary>
    /// Root evento element. Only dhProc and the Id attribute are mapped, and XmlSerializer skips
    /// any other child when reading.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot("evento", Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class TCEvento
    {
        public TCInfEvento infEvento { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfEvento
    {
        /// <summary>
        /// Kept as text and not parsed into a date.
        /// </summary>
        public string dhProc { get; set; }
        [XmlAttribute]
        public string Id { get; set; }
    }
}
