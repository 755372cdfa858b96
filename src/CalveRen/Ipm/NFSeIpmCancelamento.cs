/*
 * Describes the cancellation request that XmlSerializer writes: an nfse root holding the note's
 * numero, situacao and observacao, plus the prestador's cpfcnpj and numeric cidade code.
 */
using System.Xml.Serialization;

namespace CalveRen.Ipm
{
    public class NFSeIpmCancelamento
    {
        public class nfse
        {
            public nf nf { get; set; }
            public prestador prestador { get; set; }
        }

        public class nf
        {
            public string numero { get; set; }
            public string situacao { get; set; }
            public string observacao { get; set; }
        }

        public class prestador
        {
            public string cpfcnpj { get; set; }
            public int cidade { get; set; }
        }
    }
}
