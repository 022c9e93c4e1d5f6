using System;
using System.Collections.Generic;
using System.Security;
using Xunit;

namespace ZalnoLia.Tests
{
    public class XmlToolTests
    {
        private static readonly Uri Site = new Uri("https://site.example/maps/sitemap.xml");

        [Fact]
        public void GetUrlsMakesRelativeLocsAbsoluteAgainstTheSitemap()
        {
            Assert.True("<urlset><url><loc>https://other.example/a</loc></url><url><loc> b/c.html </loc></url><url><loc>/d</loc></url></urlset>".TryParse(out SecurityElement set, out _));
            List<string> urls = new List<string>();

            set.GetUrls(Site, ref urls);

            Assert.Equal(new[] { "https://other.example/a", "https://site.example/maps/b/c.html", "https://site.example/d" }, urls);
        }

        [Fact]
        public void GetSiteMapsReadsTheIndexAndDropsLocsThatAreNoUrl()
        {
            Assert.True("<sitemapindex><sitemap><loc>part1.xml</loc></sitemap><sitemap><loc>http://[bad</loc></sitemap><sitemap><loc></loc></sitemap></sitemapindex>".TryParse(out SecurityElement index, out _));
            List<string> maps = new List<string>();

            index.GetSiteMaps(Site, ref maps);

            Assert.Equal(new[] { "https://site.example/maps/part1.xml" }, maps);
        }
    }
}
