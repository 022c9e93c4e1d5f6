using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Xunit;

namespace ZalnoLia.Tests
{
    public class XmlToolTests
    {
        private static readonly Uri Site = new Uri("https://site.example/maps/sitemap.xml");

        [Fact]
        public void TryParseReadsElementsAndAttributesOrGivesTheError()
        {
            // Element and attribute names match without regard to case: Item and item both count,
            // and lang finds Lang.
            Assert.True("<feed><Item id='1' Lang='zh'>a</Item><item>b</item><other/></feed>".TryParse(out SecurityElement feed, out string none));
            Assert.Equal(string.Empty, none);
            Assert.Equal(new[] { "a", "b" }, feed.GetElements("item").Select(x => x.Text));
            Assert.Equal(new[] { "zh" }, feed.GetElements("item")[0].GetAttribute("lang"));
            Assert.Empty(feed.GetElements("other")[0].GetElements("item"));
            // A missing child or attribute gives an empty result, not null.
            Assert.Empty(feed.GetElements("other")[0].GetAttribute("id"));

            // On a parse error the element is null and the message carries a fixed prefix.
            Assert.False("<feed><item></feed>".TryParse(out SecurityElement bad, out string message));
            Assert.Null(bad);
            Assert.StartsWith("sitemap文档解析异常:", message);
        }

        [Fact]
        public void TryGetUrlsReadsOneLocPerLine()
        {
            // Each line is read on its own: a loc with a host but no scheme takes the sitemap's
            // scheme, a bare file name resolves against the sitemap's folder, and a loc that is no
            // valid URL is dropped.
            Assert.True("<loc>https://site.example/a</loc>\r\n<loc>site.example/b</loc>\n<loc>c.html</loc>\n<loc>http://[bad</loc>".TryGetUrls(Site, out string[] urls));

            Assert.Equal(new[] { "https://site.example/a", "https://site.example/b", "https://site.example/maps/c.html" }, urls);
            // Tags on lines of their own are fine; only the loc line yields a URL.
            Assert.True("<urlset>\n<url>\n<loc>/d</loc>\n</url>\n</urlset>\n".TryGetUrls(Site, out string[] sitemap));
            Assert.Equal(new[] { "https://site.example/d" }, sitemap);
        }

        [Fact]
        public void GetUrlsMakesRelativeLocsAbsoluteAgainstTheSitemap()
        {
            // Spaces around a loc are trimmed; a leading slash resolves from the site root, other
            // relative paths from the sitemap's folder.
            Assert.True("<urlset><url><loc>https://other.example/a</loc></url><url><loc> b/c.html </loc></url><url><loc>/d</loc></url></urlset>".TryParse(out SecurityElement set, out _));
            List<string> urls = new List<string>();

            // The list is passed by ref and filled in place.
            set.GetUrls(Site, ref urls);

            Assert.Equal(new[] { "https://other.example/a", "https://site.example/maps/b/c.html", "https://site.example/d" }, urls);
        }

        [Fact]
        public void GetSiteMapsReadsTheIndexAndDropsLocsThatAreNoUrl()
        {
            // Both the invalid URL and the empty loc are dropped.
            Assert.True("<sitemapindex><sitemap><loc>part1.xml</loc></sitemap><sitemap><loc>http://[bad</loc></sitemap><sitemap><loc></loc></sitemap></sitemapindex>".TryParse(out SecurityElement index, out _));
            List<string> maps = new List<string>();

            index.GetSiteMaps(Site, ref maps);

            Assert.Equal(new[] { "https://site.example/maps/part1.xml" }, maps);
        }
    }
}
