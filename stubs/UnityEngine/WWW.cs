// Stand-in for the Unity engine: WWW and WWWForm, a real HTTP POST of the url-encoded form through
// HttpClient (which honours http_proxy).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW
    {
        readonly Task task;
        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone => task.IsCompleted;

        public WWW(string url, WWWForm form)
        {
            task = Post(url, form);
        }

        async Task Post(string url, WWWForm form)
        {
            try
            {
                // A client for each request, so that it takes the proxy settings of the moment.
                using var client = new HttpClient();
                var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (System.Exception e)
            {
                error = e.Message;
            }
        }
    }
}
