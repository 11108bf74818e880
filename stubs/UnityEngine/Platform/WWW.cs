// Stand-in for the Unity engine: WWW (obsolete web request), reading a local file path or a file:// URL at once.
using System;
using System.IO;

namespace UnityEngine
{
    [Obsolete("Use UnityWebRequest")]
    public partial class WWW : IDisposable
    {
        private readonly byte[] data;

        public WWW(string url)
        {
            this.url = url;
            string path = url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring("file://".Length) : url;
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
            }
            else
            {
                error = "Couldn't open file " + path;
                data = new byte[0];
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public byte[] bytes { get { return data; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }

        public void Dispose()
        {
        }
    }
}
