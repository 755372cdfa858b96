/*
 * Wraps one HttpClient, built with the given base address and a shared timeout, for synchronous
 * GET and multipart POST calls on relative URIs. Each call runs the async request on the thread
 * pool and blocks until it ends, and each first cancels any request still pending on the same
 * client. A non-success status is thrown as an Exception carrying the reason phrase; otherwise the
 * body is returned as a string.
 */
using Presentation.Infra.Context;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalveRen.Ipm
{
    public class NFSeIpmRestClient
    {
        private readonly HttpClient client;

        public NFSeIpmRestClient(string baseAddress)
        {
            client = new HttpClient
            {
                BaseAddress = new Uri(baseAddress),
                Timeout = Context.TimeOut,
            };
        }

        public string Get(string uri)
        {
            HttpResponseMessage response = null;
            Task.WaitAll(Task.Run(async () =>
            {
                // Cancelling first aborts any call still in flight on this instance, so concurrent
                // calls on one client cut each other off.
                client.CancelPendingRequests();
                response = await client.GetAsync(uri);
            }));
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.ReasonPhrase);
            }
            string responseAsString = null;
            Task.WaitAll(Task.Run(async () =>
            {
                responseAsString = await response.Content.ReadAsStringAsync();
            }));
            return responseAsString;
        }

        public string Post(string uri, MultipartFormDataContent content)
        {
            HttpResponseMessage response = null;
            string retorno = null;
            Task.WaitAll(Task.Run(async () =>
            {
                client.CancelPendingRequests();
                response = await client.PostAsync(uri, content);
                if (!response.IsSuccessStatusCode)
                {
                    // Thrown inside the task, this reaches the caller from Task.WaitAll wrapped in
                    // an AggregateException, unlike Get, which throws it directly.
                    throw new Exception(response.ReasonPhrase);
                }
                else
                {
                    retorno = await response.Content.ReadAsStringAsync();
                }
            }));
            return retorno;
        }
    }
}
