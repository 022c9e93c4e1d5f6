using System;

namespace ZalnoLia
{
    public static class HttpTool
    {
        /// <summary>
        /// Escapes a path segment or query value, a space as "%20".
        /// </summary>
        public static string UrlEncode(string str) => Uri.EscapeDataString(str);

        /// <summary>
        /// The url made absolute against baseUri, or null where it is no URL.
        /// </summary>
        public static Uri TryGetAbsoluteUrl(string url, Uri baseUri)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            return Uri.TryCreate(baseUri, url.Trim(), out Uri result) ? result : null;
        }
    }
}
