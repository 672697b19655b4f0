// Stand-in for UnityEngine.Networking: UnityWebRequest over real HTTP. A request is sent when the
// next frame starts and completes within that frame. Setting: with UNITY_STUB_SERVER set (say
// http://127.0.0.1:8080), scheme://host[:port]/path?query goes to $UNITY_STUB_SERVER/host/path?query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", formData.fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            return new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call queues the request again here, whereas Unity throws if a request is sent
            // twice.
            Engine.requests.Add(this);
            return operation;
        }

        internal static string Redirect(string address)
        {
            string server = Environment.GetEnvironmentVariable("UNITY_STUB_SERVER");
            int scheme = address.IndexOf("://", StringComparison.Ordinal);
            if (string.IsNullOrEmpty(server) || scheme < 0) return address;
            string rest = address.Substring(scheme + 3);
            int slash = rest.IndexOfAny(new[] { '/', '?' });
            string host = slash < 0 ? rest : rest.Substring(0, slash);
            string path = slash < 0 ? "/" : rest.Substring(slash);
            if (path.StartsWith("?")) path = "/" + path;
            return server.TrimEnd('/') + "/" + host.Split(':')[0] + path;
        }

        internal void Complete()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    string type = uploadHandler.contentType ?? (headers.TryGetValue("Content-Type", out string t) ? t : "application/octet-stream");
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
                }
                foreach (var header in headers.Where(h => h.Key != "Content-Type"))
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var cancel = new CancellationTokenSource();
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                using HttpResponseMessage response = client.Send(request, cancel.Token);
                responseCode = (long)response.StatusCode;
                string body = response.Content.ReadAsStringAsync(cancel.Token).Result;
                if (downloadHandler != null) downloadHandler.text = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result != Result.Success) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is AggregateException || e is UriFormatException || e is InvalidOperationException)
            {
                result = Result.ConnectionError;
                // Every failure, a timeout included, gets this one message; Unity reports timeouts
                // and other failures with their own texts.
                error = "Cannot connect to destination host";
            }
            operation.Finish();
        }

        /// <summary>
        /// Disposing does nothing here; in Unity it frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
