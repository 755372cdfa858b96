/*
 * Describes the XML reply to an issuance request, which NFSeIpmService.EnviaNFSe deserializes.
 * That method reads only mensagem, numero_nfse, serie_nfse, data_nfse,
 * cod_verificador_autenticidade and link_nfse.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalveRen.Ipm
{
    public class NFSeIpmRetornoNFSe
    {
        public class retorno
        {
            /// <summary>
            /// Each codigo child inside mensagem becomes one string, and EnviaNFSe compares the
            /// first one with the success text.
            /// </summary>
            [XmlArray("mensagem")]
            [XmlArrayItem("codigo")]
            public List<string> mensagem { get; set; }

            public string numero_nfse { get; set; }
            public string serie_nfse { get; set; }
            public string data_nfse { get; set; }
            public string hora_nfse { get; set; }
            public string arquivo_gerador_nfse { get; set; }
            public string nome_arquivo_gerado_eletron { get; set; }
            public string link_nfse { get; set; }
            public string cod_verificador_autenticidade { get; set; }
            public string codigo_html { get; set; }
        }
    }
}
