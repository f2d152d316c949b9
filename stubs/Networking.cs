// Plain stand-in for Unity's UnityWebRequest (no network): a request prints "[WebRequest] GET url" and completes at once.
using System;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly string _url;
        private readonly string _method;

        public UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        // Form-style escaping as Unity does it: lower-case hex, '+' for spaces.
        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Console.WriteLine("[WebRequest] " + _method + " " + _url);
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
            isDone = true;
        }
    }
}
