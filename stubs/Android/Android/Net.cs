// Stand-in for Android.Net (part of Mono.Android): Uri, parsed as Android parses it (scheme, authority, path segments).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// The segment is escaped here, whereas Android appends it as already encoded; the text is
        /// joined as a plain string, so a base with a query or fragment gets the segment after it.
        /// </summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));
        public static string Encode(string s) => System.Uri.EscapeDataString(s);

        int SchemeEnd => text.IndexOf(':');
        public string Scheme => SchemeEnd > 0 ? text.Substring(0, SchemeEnd) : null;
        string Rest => SchemeEnd > 0 ? text.Substring(SchemeEnd + 1) : text;

        public string Authority
        {
            get
            {
                string r = Rest;
                if (!r.StartsWith("//"))
                    return null;
                int end = r.IndexOf('/', 2);
                return end < 0 ? r.Substring(2) : r.Substring(2, end - 2);
            }
        }

        public string Host => Authority?.Split(':')[0];

        public string Path
        {
            get
            {
                string r = Rest;
                if (r.StartsWith("//"))
                {
                    int end = r.IndexOf('/', 2);
                    r = end < 0 ? "" : r.Substring(end);
                }
                int q = r.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(q < 0 ? r : r.Substring(0, q));
            }
        }

        public IList<string> PathSegments => Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        public string LastPathSegment => PathSegments.LastOrDefault();

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}
