// Stand-in for UnityEngine.Networking (UnityWebRequest, its upload and download handlers, multipart form
// sections, UnityWebRequestTexture) and UnityEngine.WWW / WWWForm: real HTTP through System.Net.Http, run in
// the background; a request's result is taken in at the end of a frame, when isDone turns true and its
// operation completes, as in Unity. No request leaves this machine: a URL whose host is named in the
// VALDARO_HOST_MAP setting ("name=127.0.0.1:5057;other=http://127.0.0.1:5057") is sent to the address given
// (host, and port and scheme when given); any other host that is not this machine fails as unreachable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        /// <summary>
        /// The name and data are dropped in this stub, unlike Unity, where the section keeps them
        /// as one part of a multipart body.
        /// </summary>
        public MultipartFormDataSection(string name, string data)
        {
        }
    }

    public class UploadHandler : IDisposable
    {
        /// <summary>
        /// These are internal in this stub, unlike Unity's UploadHandler, which shows the body as
        /// data and the type as a settable contentType.
        /// </summary>
        internal byte[] Data;
        internal string ContentType;

        public void Dispose()
        {
            Data = null;
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            Data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] _data;

        /// <summary>The body received, or null before the response.</summary>
        public byte[] data => _data;

        /// <summary>The body as UTF-8 text, or null before the response.</summary>
        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);

        internal virtual void Receive(byte[] body)
        {
            _data = body;
        }

        public void Dispose()
        {
            _data = null;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A texture the size of the image received (its pixels are not decoded), or null.</summary>
        public Texture2D texture { get; private set; }

        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            texture = Texture2D.FromImageData(body);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    /// <summary>
    /// Lacks the webRequest property that Unity's operation has for getting back to its request.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly List<UnityWebRequest> InFlight = new List<UnityWebRequest>();

        private readonly string _method;
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private UnityWebRequestAsyncOperation _operation;
        private CancellationTokenSource _cancel;
        private Task<HttpExchange.Result> _task;

        static UnityWebRequest()
        {
            PlayerLoop.LateTick += TakeInResults;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            _method = method;
        }

        public string url { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool isDone { get; private set; }

        /// <summary>0 until a response arrives (and when none could).</summary>
        public long responseCode { get; private set; }

        /// <summary>True when no response could be had (unreachable host, refused connection, bad URL).</summary>
        public bool isNetworkError { get; private set; }

        /// <summary>The network failure, or "HTTP/1.1 code reason" for a response of 400 or more; null otherwise.</summary>
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data) { ContentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, "POST") { uploadHandler = upload, downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));
        }

        /// <summary>Form-style escaping: spaces become '+', other reserved characters %XX.</summary>
        public static string EscapeURL(string s, Encoding e)
        {
            return HttpUtility.UrlEncode(s, e ?? Encoding.UTF8);
        }

        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        /// <summary>The response's headers, or null before a response.</summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            }
            _operation = new UnityWebRequestAsyncOperation();
            _cancel = new CancellationTokenSource();
            var headers = _requestHeaders.ToList();
            var body = uploadHandler?.Data;
            var contentType = uploadHandler?.ContentType ?? (body != null ? "application/octet-stream" : null);
            _task = HttpExchange.Send(_method, url, body, contentType, headers, _cancel.Token);
            InFlight.Add(this);
            return _operation;
        }

        public void Dispose()
        {
            _cancel?.Cancel();
            InFlight.Remove(this);
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
        }

        private static void TakeInResults()
        {
            foreach (var request in InFlight.Where(r => r._task.IsCompleted).ToList())
            {
                InFlight.Remove(request);
                request.Finish(request._task.Result);
            }
        }

        private void Finish(HttpExchange.Result result)
        {
            if (result.NetworkError != null)
            {
                isNetworkError = true;
                error = result.NetworkError;
            }
            else
            {
                responseCode = result.Code;
                _responseHeaders = result.Headers;
                downloadHandler?.Receive(result.Body);
                if (result.Code >= 400)
                {
                    error = $"HTTP/1.1 {result.Code} {result.Reason}";
                }
            }
            isDone = true;
            _operation.Complete();
        }
    }

    /// <summary>The background HTTP exchange and the host map that keeps it on this machine.</summary>
    internal static class HttpExchange
    {
        private const int MaxRedirects = 32;

        /// <summary>
        /// A request gives up after 20 seconds here, unlike Unity, where a UnityWebRequest's
        /// timeout is 0 by default, meaning it waits with no limit.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(20) };

        internal sealed class Result
        {
            public long Code;
            public string Reason;
            public byte[] Body;
            public Dictionary<string, string> Headers;
            public string NetworkError;
        }

        private static int _pending;

        /// <summary>Network time is not game time: a frame waits (up to the client's timeout) for the answers on their way.</summary>
        internal static void AwaitPending()
        {
            // Unity never holds a frame for a request; here a call blocks, checking every 5 ms,
            // until no exchange is pending or the client's 20-second timeout has passed.
            var deadline = DateTime.UtcNow + Client.Timeout;
            while (Volatile.Read(ref _pending) > 0 && DateTime.UtcNow < deadline)
                Thread.Sleep(5);
        }

        internal static async Task<Result> Send(string method, string url, byte[] body, string contentType, List<KeyValuePair<string, string>> headers, CancellationToken cancel)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                return await SendNow(method, url, body, contentType, headers, cancel);
            }
            finally
            {
                Interlocked.Decrement(ref _pending);
            }
        }

        private static async Task<Result> SendNow(string method, string url, byte[] body, string contentType, List<KeyValuePair<string, string>> headers, CancellationToken cancel)
        {
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return new Result { NetworkError = "Cannot connect to destination host" };
                }
                var httpMethod = new HttpMethod(method);
                for (var hop = 0; hop <= MaxRedirects; hop++)
                {
                    var target = MapHost(uri);
                    if (target == null)
                    {
                        Console.Error.WriteLine($"[Networking stand-in] {uri.Host} is not in VALDARO_HOST_MAP and not this machine: request to {uri} not sent.");
                        return new Result { NetworkError = "Cannot resolve destination host" };
                    }
                    using (var message = new HttpRequestMessage(httpMethod, target))
                    {
                        if (body != null)
                        {
                            message.Content = new ByteArrayContent(body);
                        }
                        var type = headers.FirstOrDefault(h => string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)).Value ?? contentType;
                        if (message.Content != null && type != null)
                        {
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                        }
                        foreach (var header in headers.Where(h => !string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)))
                        {
                            if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            {
                                message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                        using (var response = await Client.SendAsync(message, cancel).ConfigureAwait(false))
                        {
                            var code = (int)response.StatusCode;
                            if (code >= 300 && code < 400 && response.Headers.Location != null)
                            {
                                uri = new Uri(uri, response.Headers.Location);
                                if (code == 303 || ((code == 301 || code == 302) && httpMethod == HttpMethod.Post))
                                {
                                    httpMethod = HttpMethod.Get;
                                    body = null;
                                }
                                continue;
                            }
                            var data = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
                            var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            foreach (var header in response.Headers.Concat(response.Content.Headers))
                            {
                                received[header.Key] = string.Join(", ", header.Value);
                            }
                            return new Result { Code = code, Reason = response.ReasonPhrase, Body = data, Headers = received };
                        }
                    }
                }
                return new Result { NetworkError = "Redirect limit exceeded" };
            }
            catch (OperationCanceledException)
            {
                return new Result { NetworkError = "Request aborted" };
            }
            catch (Exception e)
            {
                return new Result { NetworkError = "Cannot connect to destination host (" + e.Message + ")" };
            }
        }

        /// <summary>The address to use for the URL, or null when it would leave this machine.</summary>
        internal static Uri MapHost(Uri uri)
        {
            var map = Environment.GetEnvironmentVariable("VALDARO_HOST_MAP") ?? string.Empty;
            foreach (var entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var equals = entry.IndexOf('=');
                if (equals <= 0 || !string.Equals(entry.Substring(0, equals).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var to = entry.Substring(equals + 1).Trim();
                string scheme = null;
                var schemeEnd = to.IndexOf("://", StringComparison.Ordinal);
                if (schemeEnd > 0)
                {
                    scheme = to.Substring(0, schemeEnd).ToLowerInvariant();
                    to = to.Substring(schemeEnd + 3);
                }
                to = to.TrimEnd('/');
                var port = -1;
                var colon = to.LastIndexOf(':');
                if (colon > 0 && int.TryParse(to.Substring(colon + 1), out var p))
                {
                    port = p;
                    to = to.Substring(0, colon);
                }
                var builder = new UriBuilder(uri) { Host = to };
                if (scheme != null && scheme != uri.Scheme)
                {
                    builder.Scheme = scheme;
                    if (port < 0 && uri.IsDefaultPort)
                    {
                        builder.Port = -1;
                    }
                }
                if (port >= 0)
                {
                    builder.Port = port;
                }
                return IsThisMachine(builder.Uri) ? builder.Uri : null;
            }
            return IsThisMachine(uri) ? uri : null;
        }

        private static bool IsThisMachine(Uri uri)
        {
            if (uri.IsLoopback)
            {
                return true;
            }
            return IPAddress.TryParse(uri.Host, out var address) && IPAddress.IsLoopback(address);
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>Fields for a POST body, sent url-encoded.</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>application/x-www-form-urlencoded, UTF-8.</summary>
        public byte[] data
        {
            get
            {
                var body = string.Join("&", _fields.Select(f => HttpUtility.UrlEncode(f.Key, Encoding.UTF8) + "=" + HttpUtility.UrlEncode(f.Value, Encoding.UTF8)));
                return Encoding.UTF8.GetBytes(body);
            }
        }

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }

    /// <summary>The older web request, yielded on in a coroutine until it is done; sent at once.</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            _request = UnityWebRequest.Post(url, form);
            _request.SendWebRequest();
        }

        public override bool keepWaiting => !_request.isDone;

        /// <summary>The body received (also for an HTTP error); empty before the response or when none came.</summary>
        public byte[] bytes => _request.downloadHandler?.data ?? new byte[0];
    }
}
