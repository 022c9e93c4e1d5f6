using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace ZalnoLia
{
    public static class XmlTool
    {
        public static bool TryParse(this string htmlstr, out SecurityElement eles, out string message)
        {
            try
            {
                eles = SecurityElement.FromString(htmlstr);
                message = string.Empty;
                return eles != null;
            }
            catch (Exception e)
            {
                eles = null;
                message = "sitemap文档解析异常:" + e.Message;
                return false;
            }
        }
        public static SecurityElement[] GetElements(this SecurityElement e, string tag)
        {
            List<SecurityElement> ls = new List<SecurityElement>();
            if (e.Children == null)
            {
                return ls.ToArray();
            }
            foreach (SecurityElement ste in e.Children)
            {
                if (ste.Tag.ToLower().Equals(tag))
                {
                    ls.Add(ste);
                }
            }
            return ls.ToArray();
        }

        public static string[] GetAttribute(this SecurityElement e, string attname)
        {
            List<string> ls = new List<string>();
            if (e.Attributes == null)
            {
                return ls.ToArray();
            }

            foreach (System.Collections.DictionaryEntry attr in e.Attributes)
            {
                if (attr.Key is string key && key.ToLower().Equals(attname))
                {
                    ls.Add(attr.Value?.ToString() ?? string.Empty);
                }
            }
            return ls.ToArray();
        }

        public static bool TryGetUrls(this string strs, Uri srcurl, out string[] urls)
        {
            var su = new List<string>();
            foreach (var s in strs.Replace("\r", string.Empty).Split('\n'))
            {
                try
                {
                    var xu = SecurityElement.FromString(s)?.Text;
                    if (xu == null)
                    {
                        continue;
                    }
                    var tu = xu.Contains(srcurl.Host)
                        ? new Uri(xu.StartsWith("http") ? xu : "https://" + xu)
                        : new Uri(srcurl, xu);
                    su.Add(tu.AbsoluteUri);
                }
                catch (UriFormatException)
                {
                }
#if NETFRAMEWORK
                // A line that is no whole element, such as a lone opening or closing tag.
                catch (XmlSyntaxException)
                {
                }
#endif
            }
            urls = su.ToArray();
            return true;
        }

        public static void GetUrls(this SecurityElement ele, Uri srcurl, ref List<string> outarray)
        {
            if (ele.Children == null)
            {
                return;
            }
            foreach (SecurityElement ste in ele.Children)
            {
                if (ste.Tag.ToLower().Equals("url"))
                {
                    outarray.AddRange(ste.GetElements("loc")
                        .Select(x => HttpTool.TryGetAbsoluteUrl(x.Text, srcurl)?.AbsoluteUri ?? string.Empty)
                        .Where(x => x != string.Empty));
                }
                GetUrls(ste, srcurl, ref outarray);
            }
        }


        public static void GetSiteMaps(this SecurityElement ele, Uri srcurl, ref List<string> array)
        {
            if (ele.Children == null)
            {
                return;
            }
            foreach (SecurityElement ste in ele.Children)
            {
                if (ste.Tag.ToLower().Equals("sitemap"))
                {
                    array.AddRange(ste.GetElements("loc")
                        .Select(x => HttpTool.TryGetAbsoluteUrl(x.Text, srcurl)?.AbsoluteUri ?? string.Empty)
                        .Where(x => x != string.Empty));
                }
                GetSiteMaps(ste, srcurl, ref array);
            }
        }
    }
}
