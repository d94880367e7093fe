// Stands in for the Retrofit library's UnityWebRequest-based HTTP client
// (Retrofit.HttpImpl.UnityWebRequestImpl): here it sends the adapter's requests with HttpClient.
using System.Net.Http;
using System.Threading.Tasks;

namespace Retrofit.HttpImpl
{
    public class UnityWebRequestImpl
    {
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Sends the request and answers with the status code and the body text of the response.
        /// </summary>
        internal async Task<(long code, string body)> Send(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = await http.SendAsync(request))
            {
                return ((long)response.StatusCode, await response.Content.ReadAsStringAsync());
            }
        }
    }
}
