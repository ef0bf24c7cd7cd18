// Part of the engine stand-in (see UnityEngine.cs): a web request that really sends its method
// to its URL with System.Net.Http.
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; } = "";
    }

    // What SendWebRequest returns: a routine that yields it is held until the request is done.
    public class UnityWebRequestAsyncOperation
    {
        internal readonly Task task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            this.task = task;
        }
    }

    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        static readonly HttpClient client = new HttpClient();

        readonly HttpRequestMessage message;

        public DownloadHandlerBuffer downloadHandler { get; set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        // Content headers such as Content-type go on an empty body, as no body is uploaded.
        public void SetRequestHeader(string name, string value)
        {
            if (!message.Headers.TryAddWithoutValidation(name, value))
                (message.Content ??= new ByteArrayContent([])).Headers.TryAddWithoutValidation(name, value);
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Send());

        async Task Send()
        {
            try
            {
                using var response = await client.SendAsync(message);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result == Result.ProtocolError)
                    error = $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }
    }
}
