// Stand-in for UnityEngine.WWW and WWWForm: each request is answered at once, in process, by Gateway.Server (no socket).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string text { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public override bool keepWaiting => !isDone;

        public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(postData ?? new byte[0]).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                fields[Decode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Decode(pair.Substring(i + 1));
            }
            try
            {
                text = Gateway.Server.Handle(url, fields, headers, out var response);
                responseHeaders = new Dictionary<string, string>(response, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                // Only an exception from Gateway.Server.Handle sets error here; Unity's WWW also
                // sets it when the connection fails.
                text = "";
                error = e.Message;
                responseHeaders = new Dictionary<string, string>();
            }
            isDone = true;
        }

        // An answer made in process holds nothing to release.
        public void Dispose() { }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public byte[] data => Encoding.UTF8.GetBytes(body.ToString());
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" }; }
        }
    }
}
