// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers): requests really sent with HttpClient, always redirected to a host on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Complete() => Volatile.Write(ref done, true);
    }

    public class UnityWebRequest
    {
        // Replaces the scheme, host and port of every request's URL, so that no request leaves this machine:
        // MARS_WEB_HOST, else a server on this machine's port 8080.
        public static string RedirectHost = Environment.GetEnvironmentVariable("MARS_WEB_HOST") ?? "http://127.0.0.1:8080";

        private static readonly HttpClient client = new HttpClient();
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly string url;
        private readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), TargetUri());
                    if (uploadHandler?.data != null) message.Content = new ByteArrayContent(uploadHandler.data);
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (message.Content != null && string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        else if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using HttpResponseMessage response = await client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.data = body;
                    if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    // Any exception lands here and is reported as this connection error, including
                    // a malformed URL or an unparsable Content-Type value, and responseCode stays
                    // 0.
                    error = "Cannot connect to destination host (" + e.Message + ")";
                }
                finally
                {
                    // Done is flagged from a thread-pool thread only after the body, responseCode
                    // and error are written.
                    op.Complete();
                }
            });
            return op;
        }

        private Uri TargetUri()
        {
            Uri uri = new Uri(url);
            // An empty RedirectHost turns the redirect off, so the request goes to its own URL, as
            // in Unity.
            if (string.IsNullOrEmpty(RedirectHost)) return uri;
            Uri host = new Uri(RedirectHost);
            return new UriBuilder(uri) { Scheme = host.Scheme, Host = host.Host, Port = host.Port }.Uri;
        }
    }
}
