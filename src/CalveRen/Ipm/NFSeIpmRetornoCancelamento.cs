/*
 * Describes the XML reply to a cancellation: a retorno root with a list of nfse documents, each
 * holding numero and serie plus a mensagem element whose codigo children become strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalveRen.Ipm
{
    public class NFSeIpmRetornoCancelamento
    {
        public class retorno
        {
            public List<nfse> documentos { get; set; }
        }

        public class nfse
        {
            public Dados dados { get; set; }

            [XmlArray("mensagem")]
            [XmlArrayItem("codigo")]
            public List<string> mensagem { get; set; }
        }

        public class Dados
        {
            public string numero { get; set; }
            public string serie { get; set; }
        }
    }
}
