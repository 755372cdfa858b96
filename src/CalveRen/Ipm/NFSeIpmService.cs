/*
 * Sends issuance and cancellation requests to the municipal web service as multipart form posts
 * and reads the XML reply. Both methods run in the same order. They build the request object and
 * serialize it in ISO-8859-1 to a file in the temp folder. They then post that file together with
 * login, password and city fields, and deserialize the reply. If the first message differs from
 * the success text, either method throws with every message joined by line breaks. On success,
 * EnviaNFSe copies the number, series, date, verification code and link into the lot's first note.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.TypeExtension;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Net.Http;

namespace CalveRen.Ipm
{
    public class NFSeIpmService
    {
        public static void EnviaNFSe(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var builder = new NFSeIpmEnvioBuilder();
            // Only the first note of the lot is sent, and any further notes in lote.Notas are
            // ignored. An empty list makes First throw.
            var nfse = builder.BuildNFSe(empresa, lote.Notas.First());

            var serializer = new XmlSerializer(typeof(NFSeIpmEnvio.nfse));
            // The file name joins the CNPJ/CPF with a yyyyMMdd date and an HHmmss time. Two sends
            // within the same second produce the same name, and FileMode.Create overwrites the
            // earlier file.
            var file = string.Format("{0}_{1:yyyyMMdd}_{2:HHmmss}.xml",
                                        empresa.CnpjCpf.DesformataCnpjCpf(),
                                        DateTime.Today,
                                        DateTime.Now);
            var writer = new StreamWriter(File.Open(Path.GetTempPath() + "\\" + file, FileMode.Create),
                          Encoding.GetEncoding("ISO-8859-1"));
            serializer.Serialize(writer, nfse);
            // Closing the writer flushes and releases the file before it is opened again for
            // reading below.
            writer.Close();

            var httpClient = new NFSeIpmRestClient(empresa.UrlWebServiceNFSe);
            using MultipartFormDataContent multipartContent = new MultipartFormDataContent();
            multipartContent.Add(new StringContent(empresa.CnpjCpf.DesformataCnpjCpf()), "login");
            multipartContent.Add(new StringContent(empresa.SenhaWebServiceNFSe), "senha");
            multipartContent.Add(new StringContent(empresa.EnderecoDaSede.CodigoTomDoMunicipio), "cidade");
            // The file is read back from disk and attached as the f1 part, with a text/xml content
            // type and the file name.
            var byteContent = new StreamContent(File.OpenRead(Path.GetTempPath() + "\\" + file));
            byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
            multipartContent.Add(byteContent, "f1", file);
            var response = httpClient.Post("?eletron=1", multipartContent);

            if (response == null)
                throw new Exception("Sem resposta do webservice da prefeitura!");

            XmlSerializer responseSerializer = new XmlSerializer(typeof(NFSeIpmRetornoNFSe.retorno));
            StringReader stringReader = new StringReader(response);
            var responseXml = (NFSeIpmRetornoNFSe.retorno)responseSerializer.Deserialize(stringReader);

            // This path fails only when messages exist and the first is not exactly "00001 -
            // Sucesso"; a missing or empty mensagem counts as success. Before throwing, the lot is
            // marked Erro with today's receipt date, so the caller sees the updated lot state.
            if (responseXml.mensagem != null && responseXml.mensagem.Any() && responseXml.mensagem.First() != "00001 - Sucesso")
            {
                lote.DataRecebimento = DateTime.Today;
                lote.Situacao = SituacaoLoteDeRPSVO.Erro;
                var sb = new StringBuilder();
                foreach (var msg in responseXml.mensagem)
                    sb.AppendLine(msg);
                throw new Exception(sb.ToString());
            }

            lote.DataRecebimento = DateTime.Today;
            lote.Situacao = SituacaoLoteDeRPSVO.Armazenado;

            var nota = lote.Notas.First();
            // ToInt and ToDateTime with dd/MM/yyyy convert the reply strings. .Value throws when
            // ToDateTime yields no value.
            nota.NumeroDaNota = responseXml.numero_nfse.ToInt();
            nota.Serie = responseXml.serie_nfse;
            nota.DataDeEmissao = responseXml.data_nfse.ToDateTime("dd/MM/yyyy").Value;
            nota.CodigoDeVerificacao = responseXml.cod_verificador_autenticidade;
            nota.LinkNFSe = responseXml.link_nfse;
        }

        /// <summary>
        /// Cancels one note with the same file-and-post flow as EnviaNFSe. It changes no field on
        /// the note, so a return without an exception is the only sign of success.
        /// </summary>
        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa)
        {
            var builder = new NFSeIpmCancelamentoBuilder();
            var cancelamento = builder.BuildCancelamento(empresa, nota, justificativa);

            var serializer = new XmlSerializer(typeof(NFSeIpmCancelamento.nfse));
            var file = string.Format("{0}_{1:yyyyMMdd}_{2:HHmmss}.xml",
                                        empresa.CnpjCpf.DesformataCnpjCpf(),
                                        DateTime.Today,
                                        DateTime.Now);
            var writer = new StreamWriter(File.Open(Path.GetTempPath() + "\\" + file, FileMode.Create),
                          Encoding.GetEncoding("ISO-8859-1"));
            serializer.Serialize(writer, cancelamento);
            writer.Close();

            var httpClient = new NFSeIpmRestClient(empresa.UrlWebServiceNFSe);
            using MultipartFormDataContent multipartContent = new MultipartFormDataContent();
            multipartContent.Add(new StringContent(empresa.CnpjCpf.DesformataCnpjCpf()), "login");
            multipartContent.Add(new StringContent(empresa.SenhaWebServiceNFSe), "senha");
            multipartContent.Add(new StringContent(empresa.EnderecoDaSede.CodigoTomDoMunicipio), "cidade");
            var byteContent = new StreamContent(File.OpenRead(Path.GetTempPath() + "\\" + file));
            byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
            multipartContent.Add(byteContent, "f1", file);
            var response = httpClient.Post("?eletron=1", multipartContent);

            if (response == null)
                throw new Exception("Sem resposta do webservice da prefeitura!");

            XmlSerializer responseSerializer = new XmlSerializer(typeof(NFSeIpmRetornoCancelamento.retorno));
            StringReader stringReader = new StringReader(response);
            var responseXml = (NFSeIpmRetornoCancelamento.retorno)responseSerializer.Deserialize(stringReader);
            // Only the first document's messages are checked. A missing documentos list, or a
            // document with no mensagem, counts as success.
            var mensagem = responseXml.documentos?.FirstOrDefault()?.mensagem;

            if (mensagem != null && mensagem.Any() && mensagem.First() != "00001 - Sucesso")
            {
                var sb = new StringBuilder();
                foreach (var msg in mensagem)
                    sb.AppendLine(msg);
                throw new Exception(sb.ToString());
            }
        }
    }
}
