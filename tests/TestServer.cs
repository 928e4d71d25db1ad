/*
 * Builds one in-memory HttpClient over WebApiConfig's routing and sends GET requests with optional
 * actionBy and Authorization headers, blocking until each answer arrives.
 */
using System.Net.Http;
using System.Web.Http;
using Api.Authorization_Net;

namespace Api.Authorization_Net.Tests
{
    // The service as the host joins it, in memory: WebApiConfig.Register on an HttpServer.
    public static class TestServer
    {
        /// <summary>
        /// Static, so one client and server are built once and shared by every test class.
        /// </summary>
        public static readonly HttpClient Client = Create();

        static HttpClient Create()
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new System.Uri("http://localhost/") };
        }

        public static HttpResponseMessage Get(string path, string actionBy, string authorization = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, path);
            if (actionBy != null)
            {
                request.Headers.Add("actionBy", actionBy);
            }
            if (authorization != null)
            {
                // Without validation the header goes through exactly as written, whatever scheme
                // it names.
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }
            // Result blocks until the in-memory pipeline has answered.
            return Client.SendAsync(request).Result;
        }
    }
}
