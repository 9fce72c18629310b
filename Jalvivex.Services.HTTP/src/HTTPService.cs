/*
 * Sends GET requests and JSON POSTs through one shared HttpClient and hands back the status code
 * and body text of each answer; it also builds query strings and Basic authorization values for
 * callers to put into the URL or the headers. Get and PostJSON only build the request; Send adds
 * the caller's headers, sends the request, reads the body and disposes both request and response.
 */
using Jalvivex.Services.Serializer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Jalvivex.Services.HTTP
{
    public interface IHttpResponse
    {
        int StatusCode { get; }
        string Response { get; }
    }

    public class HttpResponse : IHttpResponse
    {
        public int StatusCode { get; set; }
        public string Response { get; set; }
    }

    /// <summary>
    /// Thin HTTP client: answers carry the status and the body text, a non-2xx answer is returned,
    /// not thrown.
    /// </summary>
    public static class HTTPService
    {
        /// <summary>
        /// Shared by every call, which is why headers go onto each request and never onto the
        /// client's defaults.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        public static Task<IHttpResponse> Get(string url, IDictionary<string, string> headers = null)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), headers);
        }

        /// <summary>
        /// A string body is sent as it is; any other object is serialized to JSON first.
        /// </summary>
        public static Task<IHttpResponse> PostJSON(string url, object body, IDictionary<string, string> headers = null)
        {
            // A null body is not a string, so it goes to JSON.Serialize.
            var json = body as string ?? JSON.Serialize(body);
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            return Send(request, headers);
        }

        /// <summary>
        /// Gives no leading "?"; an empty dictionary gives "". Values are formatted with the
        /// invariant culture, so {"q":"a b","n":1.5} gives "q=a%20b&amp;n=1.5" on any machine, and
        /// a null value gives "q=".
        /// </summary>
        public static string GetUrlQuery(IDictionary<string, object> args)
        {
            return string.Join("&", args.Select(x => Uri.EscapeDataString(x.Key) + "=" +
                Uri.EscapeDataString(Convert.ToString(x.Value, CultureInfo.InvariantCulture) ?? "")));
        }

        /// <summary>
        /// For example, login "u" and password "p" encode "u:p" and give "Basic dTpw".
        /// </summary>
        public static string GetBasicAuthHeader(string login, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{login}:{password}"));
        }

        private static async Task<IHttpResponse> Send(HttpRequestMessage request, IDictionary<string, string> headers)
        {
            // Disposing the request also disposes its content, once the send is over.
            using (request)
            {
                // A null header dictionary means no extra headers.
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    // Content headers such as Content-Type are refused on request headers and
                    // dropped without an error; the JSON content type comes from the StringContent
                    // in PostJSON.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // A non-2xx status comes back as a value, but a network failure or a timeout still
                // throws out of this await.
                using (var response = await _client.SendAsync(request))
                {
                    // The body is read before the response is disposed.
                    return new HttpResponse
                    {
                        StatusCode = (int)response.StatusCode,
                        Response = await response.Content.ReadAsStringAsync()
                    };
                }
            }
        }
    }
}
