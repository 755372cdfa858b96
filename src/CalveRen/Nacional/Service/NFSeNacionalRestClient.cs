/*
 * Static client for the national NFSe REST API that presents a client certificate on every
 * request. The public Get overloads turn up to five arguments into path segments and pass them to
 * the private get, while Post sends a JSON body. Both run the async HttpClient call on a worker
 * task and block until it ends, returning an ApiResponseDTO with the success flag, the reason
 * phrase and the body. Each call builds a new HttpClient through initClient, which picks the base
 * address from the ambiente string. Post also stamps LoginTime, which IsLogged combines with
 * SessionId.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.TypeExtension;
using CalveRen.Nacional.Service;
using Presentation.Infra.Context;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace CalveRen.Nacional.Service
{
    public static class NFSeRestClient
    {
        #region atributos
        public static string SessionId { get; set; }

        public static List<int> IdsFuncionalidadesPermitidas { get; set; }

        /// <summary>
        /// Set only by Post, after each completed post; IsLogged compares it with the last hour.
        /// </summary>
        public static DateTime LoginTime { get; private set; }

        /// <summary>
        /// True only while SessionId is non-null and the last Post finished less than one hour ago.
        /// For example, a post at 10:00 keeps it true until just after 11:00.
        /// </summary>
        public static bool IsLogged
        {
            get { return SessionId == null ? false : LoginTime > DateTime.Now.AddHours(-1); }
        }
        #endregion

        #region métodos
        #region get
        /// <summary>
        /// With no parameters, the uri is requested exactly as given.
        /// </summary>
        public static ApiResponseDTO Get(string ambiente, 
                                         X509Certificate2 certificado,
                                         string uri)
        {
            return get(ambiente, certificado, uri, null);
        }

        public static ApiResponseDTO Get(string ambiente,
                                         X509Certificate2 certificado,
                                         string uri,
                                         object p1)
        {
            // Each argument becomes one path segment, in argument order. toString formats DateTime
            // values as yyyyMMdd and all other values through ToString.
            List<string> parameters = new List<string>() { (toString(p1)) };
            return get(ambiente, certificado, uri, parameters);
        }

        public static ApiResponseDTO Get(string ambiente,
                                         X509Certificate2 certificado,
                                         string uri,
                                         object p1,
                                         object p2)
        {
            List<string> parameters = new List<string>() { (toString(p1)), (toString(p2)) };
            return get(ambiente, certificado, uri, parameters);
        }

        public static ApiResponseDTO Get(string ambiente,
                                         X509Certificate2 certificado,
                                         string uri,
                                         object p1,
                                         object p2,
                                         object p3)
        {
            List<string> parameters = new List<string>() { (toString(p1)), (toString(p2)), (toString(p3)) };
            return get(ambiente, certificado, uri, parameters);
        }

        public static ApiResponseDTO Get(string ambiente,
                                         X509Certificate2 certificado,
                                         string uri, 
                                         object p1, 
                                         object p2,
                                         object p3, 
                                         object p4)
        {
            List<string> parameters = new List<string>() { (toString(p1)),
                                                           (toString(p2)),
                                                           (toString(p3)),
                                                           (toString(p4)) };
            return get(ambiente, certificado, uri, parameters);
        }

        public static ApiResponseDTO Get(string ambiente,
                                         X509Certificate2 certificado,
                                         string uri,
                                         object p1,
                                         object p2,
                                         object p3,
                                         object p4,
                                         object p5)
        {
            List<string> parameters = new List<string>() { (toString(p1)),
                                                           (toString(p2)),
                                                           (toString(p3)),
                                                           (toString(p4)),
                                                           (toString(p5)) };
            return get(ambiente, certificado, uri, parameters);
        }
        #endregion

        #region post

        /// <summary>
        /// Posts dados as a UTF-8 application/json body to uri, resolved against the base address
        /// chosen for the environment.
        /// </summary>
        public static ApiResponseDTO Post(string ambiente, X509Certificate2 certificado, string uri, string dados)
        {
            var contents = new StringContent(dados, Encoding.UTF8, "application/json");
            ApiResponseDTO apiResponse = null;

            // Task.Run combined with Task.WaitAll blocks the calling thread until the request
            // completes. An exception raised inside surfaces wrapped in an AggregateException.
            Task.WaitAll(Task.Run(async () =>
            {
                var client = initClient(ambiente, certificado);
                client.CancelPendingRequests();
                HttpResponseMessage response = await client.PostAsync(uri, contents);
                // The body is read whatever the status code, so error replies still reach the
                // caller in Dados.
                apiResponse = new ApiResponseDTO()
                {
                    IsSucesso = response.IsSuccessStatusCode,
                    Mensagem = response.ReasonPhrase,
                    Dados = await response.Content.ReadAsStringAsync()
                };
            }));

            LoginTime = DateTime.Now;
            return apiResponse;
        }
        #endregion



        #region private methods

        /// <summary>
        /// Appends each parameter as "/value", and a null or whitespace value is written as the
        /// literal segment "null". For example, uri "nfse" with parameters "123" and "" becomes
        /// "nfse/123/null".
        /// </summary>
        private static ApiResponseDTO get(string ambiente,
                                          X509Certificate2 certificado,
                                          string uri,
                                          IEnumerable<string> parameters)
        {
            if (parameters != null)
            {
                foreach (string parameter in parameters)
                {
                    string nonNullParameter = string.IsNullOrWhiteSpace(parameter) 
                                                  ? "null" 
                                                  : parameter;
                    uri += "/" + nonNullParameter;
                }
            }

            ApiResponseDTO apiResponse = null;

            Task.WaitAll(Task.Run(async () =>
            {
                var client = initClient(ambiente, certificado);
                client.CancelPendingRequests();
                var response = await client.GetAsync(uri);
                apiResponse = new ApiResponseDTO() { IsSucesso = response.IsSuccessStatusCode, Mensagem = response.ReasonPhrase};
                // Dados is filled only when the media type matches MimeTypeVO.json, and
                // DadosAsStream only when it matches MimeTypeVO.pdf. Any other or missing content
                // type leaves both unset, so only the status and the reason phrase are returned.
                if (response.Content.Headers.ContentType?.MediaType == MimeTypeVO.json.Tipo)
                    apiResponse.Dados = await response.Content.ReadAsStringAsync();
                else if (response.Content.Headers.ContentType?.MediaType == MimeTypeVO.pdf.Tipo)
                {
                    System.IO.Stream stream = await response.Content.ReadAsStreamAsync();
                    // The PDF is copied into a MemoryStream and rewound to position zero, so the
                    // caller reads it from the start.
                    apiResponse.DadosAsStream = new System.IO.MemoryStream();
                    await stream.CopyToAsync(apiResponse.DadosAsStream);
                    apiResponse.DadosAsStream.Position = 0;
                }
            }));
            return apiResponse;
        }

        /// <summary>
        /// Builds a new handler and client on every call and attaches the certificate to the
        /// handler's ClientCertificates. The homologation URL is used only when ambiente is exactly
        /// "Homologação"; any other value, such as "Produção", uses Context.UrlSefinNacional.
        /// </summary>
        private static HttpClient initClient(string ambiente, X509Certificate2 certificado)
        {
            var handler = new HttpClientHandler();
            handler.ClientCertificates.Add(certificado);

            var client = new HttpClient(handler)
            {
                BaseAddress = new Uri(ambiente == "Homologação" ? Context.UrlSefinNacionalHomologacao : Context.UrlSefinNacional),
                Timeout = Context.TimeOut
            };
            return client;
        }

        /// <summary>
        /// DateTime values become yyyyMMdd and null stays null, which get then turns into the
        /// segment "null".
        /// </summary>
        private static string toString(object value)
        {
            if (value is DateTime)
                return string.Format("{0:yyyyMMdd}", value);
            else
                return value?.ToString();
        }
        #endregion
    }
    #endregion
}
