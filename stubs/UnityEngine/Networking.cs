// Stand-in for the Unity engine's web requests: UnityEngine.Networking (UnityWebRequest,
// DownloadHandler) and UnityEngine's WWW and WWWForm. Real HTTP through System.Net.Http on a
// background thread; the result is handed over on the main thread in a later frame.
// Setting GAME_HOSTS maps the hosts the scripts name to this machine, e.g.
// "translation-service.example=127.0.0.1:5080,payment.example=127.0.0.1:5080" (the scheme becomes
// http). A host not in the map is never contacted: the request fails at once with a network error,
// as it does when GAME_INTERNET=none (Application.internetReachability NotReachable).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        private byte[] body;
        private string contentType;
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public bool useHttpContinue { get; set; } = true;
        /// <summary>
        /// This stub stores chunkedTransfer but never sets it on the outgoing request. Unity uses
        /// it to choose chunked transfer encoding for the upload.
        /// </summary>
        public bool chunkedTransfer { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST")
            {
                body = formData.data,
                contentType = "application/x-www-form-urlencoded",
            };
        }

        /// <summary>
        /// Get is internal in this stub, so only WWW reaches it. Unity's UnityWebRequest.Get is
        /// public.
        /// </summary>
        internal static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public UnityWebRequestAsyncOperation Send()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            operation = new UnityWebRequestAsyncOperation { isDone = false };
            Uri target = WebHosts.Resolve(url);
            if (target == null)
            {
                Finish(0, new byte[0], "Cannot resolve destination host", true);
                return operation;
            }
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            message.Headers.ExpectContinue = useHttpContinue;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await WebHosts.Client.SendAsync(message))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync();
                        int code = (int)response.StatusCode;
                        string httpError = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null;
                        Engine.RunNextFrame(() => Finish(code, data, httpError, false));
                    }
                }
                catch (TaskCanceledException)
                {
                    Engine.RunNextFrame(() => Finish(0, new byte[0], "Request timeout", true));
                }
                catch (Exception)
                {
                    Engine.RunNextFrame(() => Finish(0, new byte[0], "Cannot connect to destination host", true));
                }
            });
            return operation;
        }

        private void Finish(long code, byte[] data, string errorText, bool networkError)
        {
            responseCode = code;
            downloadHandler.bytes = data;
            error = errorText;
            isNetworkError = networkError;
            isDone = true;
            operation.Complete();
        }
    }

    // The host map (GAME_HOSTS) and the one HTTP client.
    internal static class WebHosts
    {
        public static readonly HttpClient Client = new HttpClient();

        /// <summary>The loopback address a URL goes to, or null when it must not be contacted.</summary>
        public static Uri Resolve(string url)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable) return null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return null;
            foreach (string entry in (Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "").Split(','))
            {
                string[] pair = entry.Split('=');
                if (pair.Length != 2 || !string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                if (!Uri.TryCreate("http://" + pair[1].Trim(), UriKind.Absolute, out Uri mapped) || !IsLoopback(mapped.Host)) return null;
                return new UriBuilder(uri) { Scheme = "http", Host = mapped.Host, Port = mapped.Port }.Uri;
            }
            return null;
        }

        private static bool IsLoopback(string host)
        {
            return host == "localhost" || (IPAddress.TryParse(host.Trim('[', ']'), out IPAddress ip) && IPAddress.IsLoopback(ip));
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value ?? ""));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.Send();
        }

        public bool isDone { get { return request.isDone; } }
        public override bool keepWaiting { get { return !request.isDone; } }
        public string text { get { return isDone ? request.downloadHandler.text : ""; } }
        public string error { get { return request.error; } }
    }
}
