// Stand-in for Unity's UnityEngine: WWW and WWWForm (file:// reads the file, http(s) goes through the http_proxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        List<object[]> m_files = new List<object[]>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_files.Add(new object[] { fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream" });
        }

        internal HttpContent Content()
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (object[] file in m_files)
            {
                ByteArrayContent part = new ByteArrayContent((byte[])file[1]);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue((string)file[3]);
                content.Add(part, (string)file[0], (string)file[2]);
            }
            return content;
        }
    }

    public sealed class WWW
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        string m_text;

        // Requests in flight; each frame starts once they have ended, so runs repeat exactly however fast frames go.
        static readonly List<Task> s_requests = new List<Task>();

        public WWW(string url)
        {
            lock (s_requests) s_requests.Add(Task.Run(delegate { Fetch(url, null); }));
        }

        public WWW(string url, WWWForm form)
        {
            HttpContent content = form.Content();
            lock (s_requests) s_requests.Add(Task.Run(delegate { Fetch(url, content); }));
        }

        internal static void WaitForRequests()
        {
            Task[] requests;
            lock (s_requests)
            {
                requests = s_requests.ToArray();
                s_requests.Clear();
            }
            Task.WaitAll(requests, 30000);
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public string error
        {
            get { return m_error; }
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        public string text
        {
            get
            {
                if (!m_done)
                    return "";
                if (m_text == null)
                    m_text = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true).ReadToEnd();
                return m_text;
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D result = new Texture2D(2, 2);
                result.LoadImage(m_bytes);
                return result;
            }
        }

        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                    result.Append('+');
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
                    result.Append('%').Append(b.ToString("x2"));
                else
                    result.Append((char)b);
            }
            return result.ToString();
        }

        void Fetch(string url, HttpContent content)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    m_bytes = ReadFile(url);
                else
                    m_bytes = Request(url, content);
            }
            catch (Exception e)
            {
                m_bytes = new byte[0];
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            m_done = true;
        }

        static byte[] ReadFile(string url)
        {
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            while (path.StartsWith("//"))
                path = path.Substring(1);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                path = path.Substring(1);
            if (!File.Exists(path))
                throw new IOException("Couldn't open file " + path);
            return File.ReadAllBytes(path);
        }

        static byte[] Request(string url, HttpContent content)
        {
            // An https URL is fetched over plain http in this stub, unlike Unity, which keeps the
            // https request.
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url.Substring("https://".Length);
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            HttpClientHandler handler = new HttpClientHandler();
            handler.UseProxy = !string.IsNullOrEmpty(proxy);
            if (handler.UseProxy)
                handler.Proxy = new WebProxy(proxy);
            using (HttpClient client = new HttpClient(handler))
            {
                HttpResponseMessage response = content == null
                    ? client.GetAsync(url).Result
                    : client.PostAsync(url, content).Result;
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }
    }
}
