// Stand-in for the Microsoft.Http client library, which no package registry serves: only the members
// that Form1 calls, handing the real HTTP work on to System.Net.Http.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Http
{
    public class HttpClient : IDisposable
    {
        readonly System.Net.Http.HttpClient client;

        public HttpClient(string baseAddress)
        {
            client = new System.Net.Http.HttpClient { BaseAddress = new Uri(baseAddress) };
        }

        public HttpResponseMessage Get(string uri)
        {
            return Send(HttpMethod.Get, uri, null);
        }

        public HttpResponseMessage Post(string uri, HttpContent body)
        {
            return Send(HttpMethod.Post, uri, body);
        }

        public HttpResponseMessage Put(string uri, HttpContent body)
        {
            return Send(HttpMethod.Put, uri, body);
        }

        public HttpResponseMessage Delete(string uri)
        {
            return Send(HttpMethod.Delete, uri, null);
        }

        HttpResponseMessage Send(HttpMethod method, string uri, HttpContent body)
        {
            var request = new HttpRequestMessage(method, uri) { Content = body == null ? null : body.Content };
            // Off the calling thread, so that a window's synchronization context cannot deadlock the wait.
            return new HttpResponseMessage(Task.Run(() => client.SendAsync(request)).Result);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public class HttpResponseMessage
    {
        readonly System.Net.Http.HttpResponseMessage response;

        internal HttpResponseMessage(System.Net.Http.HttpResponseMessage response)
        {
            this.response = response;
        }

        public HttpContent Content
        {
            get { return new HttpContent(response.Content); }
        }

        // Throws HttpRequestException on a status outside 2xx.
        public void EnsureStatusIsSuccessful()
        {
            response.EnsureSuccessStatusCode();
        }
    }

    public class HttpContent
    {
        internal readonly System.Net.Http.HttpContent Content;

        internal HttpContent(System.Net.Http.HttpContent content)
        {
            Content = content;
        }

        public static HttpContent CreateEmpty()
        {
            return new HttpContent(new ByteArrayContent(new byte[0]));
        }

        public string ReadAsString()
        {
            return Content.ReadAsStringAsync().Result;
        }

        public XElement ReadAsXElement()
        {
            return XElement.Parse(ReadAsString());
        }
    }
}
