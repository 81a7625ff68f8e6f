// Stand-in for the Crestron SIMPL# HTTP client (Crestron.SimplSharp.Net.Http): only the members that the
// library calls. Requests go out for real through .NET's System.Net.Http. Not Crestron's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using NetHttp = System.Net.Http;

namespace Crestron.SimplSharp.Net.Http
{
    /// <summary>
    /// Requests built from these stub types go out through System.Net.Http. Any non-2xx answer is
    /// read in full and then thrown as HttpException carrying that response. A request that cannot
    /// be sent, or that times out, throws HttpException with a null response.
    /// </summary>
    public enum RequestType
    {
        Post
    }

    public class UrlParser
    {
        private readonly string _url;

        public UrlParser(string url) { _url = url; }

        public override string ToString() => _url;
    }

    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class HttpHeaders
    {
        internal readonly List<HttpHeader> Items = new List<HttpHeader>();

        public void AddHeader(HttpHeader header) => Items.Add(header);
    }

    public class HttpClientRequest
    {
        public RequestType RequestType { get; set; }
        public UrlParser Url { get; set; }
        public HttpHeaders Header { get; set; }
        public string ContentString { get; set; }
    }

    public class HttpClientResponse
    {
        public int Code { get; internal set; }
        public string ContentString { get; internal set; }
    }

    /// <summary>
    /// Thrown for any answer but 2xx, carrying that answer, and with no response when the host cannot be reached.
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(string message, HttpClientResponse response, Exception inner = null) : base(message, inner)
        {
            Response = response;
        }

        public HttpClientResponse Response { get; }
    }

    public class HttpClient : IDisposable
    {
        private readonly NetHttp.HttpClient _client = new NetHttp.HttpClient();

        public HttpClientResponse Dispatch(HttpClientRequest request)
        {
            // The method name comes from the enum name, so Post becomes "POST".
            var method = new NetHttp.HttpMethod(request.RequestType.ToString().ToUpperInvariant());
            var message = new NetHttp.HttpRequestMessage(method, request.Url.ToString());
            message.Content = new NetHttp.ByteArrayContent(Encoding.UTF8.GetBytes(request.ContentString ?? ""));
            foreach (var header in request.Header.Items)
            {
                // Content-Type and Content-Length belong to the body; every other header to the request.
                if (!message.Headers.TryAddWithoutValidation(header.Name, header.Value))
                    message.Content.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }

            NetHttp.HttpResponseMessage answer;
            try
            {
                answer = _client.Send(message);
            }
            catch (Exception e) when (e is NetHttp.HttpRequestException || e is TaskCanceledException)
            {
                throw new HttpException(e.Message, null, e);
            }

            var response = new HttpClientResponse
            {
                Code = (int) answer.StatusCode,
                ContentString = new StreamReader(answer.Content.ReadAsStream()).ReadToEnd()
            };
            if (!answer.IsSuccessStatusCode)
                throw new HttpException("HTTP status " + response.Code, response);
            return response;
        }

        public void Dispose() => _client.Dispose();
    }
}
