/*
 * Stand-in for the Unity engine's web requests (UnityEngine.Networking): UnityWebRequest.Post sends
 * the WWWForm for real, url-encoded, with HttpClient; the operation that Send returns is done when
 * the answer has come, and a coroutine that yields it waits until then. Dispose has nothing to
 * release here.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly WWWForm form;

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        private UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return new UnityWebRequestAsyncOperation { task = Run() };
        }

        private async Task Run()
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                responseCode = (long)response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                downloadHandler.text = await response.Content.ReadAsStringAsync();
            }
            catch (System.Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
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
}
