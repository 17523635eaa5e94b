// Stands in for Unity's UnityEngine.Networking: real HTTP through HttpClient. The hosts the game
// names don't exist here, so Host.MapHost points a host name at a base address on this machine; a
// host that isn't mapped fails as a connection error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;

    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>
        /// Every request here gives up after 30 seconds, unlike Unity, where a request's timeout
        /// defaults to 0 and so never expires.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>
        /// A space becomes %20 here, whereas Unity's EscapeURL writes it as a plus sign.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? string.Empty);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Completes before it returns, so every run takes the same frames; the coroutine still
        /// resumes on the next frame, as it would in Unity.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { request = this };
            var uri = new Uri(url);
            if (!Host.HostMap.TryGetValue(uri.Host, out string baseAddress))
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
                return op;
            }
            var message = new HttpRequestMessage(new HttpMethod(method), baseAddress.TrimEnd('/') + uri.PathAndQuery);
            string contentType = null;
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            try
            {
                using HttpResponseMessage response = Client.Send(message);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode) result = Result.Success;
                else Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
            }
            catch (HttpRequestException e)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            return op;
        }

        private void Fail(Result r, string message)
        {
            result = r;
            error = message;
            if (downloadHandler != null && downloadHandler.data == null) downloadHandler.data = new byte[0];
        }

        /// <summary>
        /// Releases nothing in this stub, unlike Unity, which frees the request's native resources
        /// and, by default, its upload and download handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
