// Stands in for the Unity engine's UnityWebRequest and WWWForm: real HTTP, with the game's hosts mapped to the loopback server.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { this.fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { this.AddField(fieldName, i.ToString()); }
        public byte[] data { get { return new FormUrlEncodedContent(this.fields).ReadAsByteArrayAsync().Result; } }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
        public byte[] data { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public byte[] data { get { return this.payload; } }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.payload = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private volatile bool done;

        public override bool isDone { get { return this.done; } }

        internal void Finish() { this.done = true; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>
        /// Every request starts with a buffer download handler here; in Unity, a request made with
        /// these constructors has no download handler until one is set, and only helpers such as
        /// Get and Post attach one.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return this.operation != null && this.operation.isDone; } }
        public bool isNetworkError { get { return this.isDone && this.responseCode == 0; } }
        public bool isHttpError { get { return this.responseCode >= 400; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" }
            };
        }

        public void SetRequestHeader(string name, string value) { this.headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            this.operation = new UnityWebRequestAsyncOperation();
            Task.Run(this.Send);
            return this.operation;
        }

        /// <summary>
        /// A host that ends in ".example" goes to GAME_SERVER_URL (the loopback server), with its
        /// own name kept in the Host header.
        /// </summary>
        internal static Uri MapHost(string url, out string host)
        {
            var uri = new Uri(url);
            host = null;
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (uri.Host.EndsWith(".example", StringComparison.Ordinal) && !string.IsNullOrEmpty(server))
            {
                host = uri.Host;
                return new Uri(new Uri(server), uri.PathAndQuery);
            }
            return uri;
        }

        private async Task Send()
        {
            try
            {
                string host;
                var request = new HttpRequestMessage(new HttpMethod(this.method), MapHost(this.url, out host));
                if (host != null) request.Headers.Host = host;
                if (this.uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(this.uploadHandler.payload ?? new byte[0]);
                    string contentType = this.uploadHandler.contentType;
                    if (this.headers.ContainsKey("Content-Type")) contentType = this.headers["Content-Type"];
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
                foreach (KeyValuePair<string, string> header in this.headers)
                {
                    if (header.Key != "Content-Type") request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                HttpResponseMessage response = await client.SendAsync(request);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (this.downloadHandler != null)
                {
                    this.downloadHandler.data = body;
                    this.downloadHandler.text = Encoding.UTF8.GetString(body);
                }
                this.responseCode = (long)response.StatusCode;
                if (!response.IsSuccessStatusCode) this.error = "HTTP/1.1 " + this.responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                this.responseCode = 0;
                this.error = e.Message;
            }
            this.operation.Finish();
        }

        /// <summary>
        /// Does nothing here; in Unity, Dispose frees the request's resources and aborts it if it
        /// is still running.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A PNG answer gives a texture of its size (read from its header); anything else gives none.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] png = this.data;
                // A JPEG answer gives null here and no pixels are ever loaded, while Unity's
                // DownloadHandlerTexture decodes both PNG and JPEG data into a filled texture.
                if (png == null || png.Length < 24 || png[0] != 0x89 || png[1] != (byte)'P' || png[2] != (byte)'N' || png[3] != (byte)'G') return null;
                return new Texture2D(BigEndian(png, 16), BigEndian(png, 20));
            }
        }

        private static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

        public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }
}
