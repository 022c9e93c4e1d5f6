using System;
using System.Net;
using Xunit;

namespace ZalnoLia.Tests
{
    public class WebClientTests
    {
        [Fact]
        public void RequestHandlerPutsHeadersAcceptAuthorizationAndCookiesOnTheRequest()
        {
            using LocalServer server = new LocalServer("{\"ok\":1}");
            using WebClient client = new WebClient();
            client.Headers["X-Trace"] = "t1";
            // The cookie is scoped to the server's URI, so it goes out with this request.
            client.Cookie.Add(server.Uri, new Cookie("sid", "abc"));

            // The header set on the client has to arrive together with the JSON Accept header and
            // the given Authorization value.
            string answer = client.WxPostJsonString(server.Uri, "{\"a\":1}", "Bearer k");

            Assert.Equal("{\"ok\":1}", answer);
            Assert.Equal("{\"a\":1}", server.LastBody);
            Assert.Equal("t1", server.LastHeaders["X-Trace"]);
            Assert.Equal("application/json", server.LastHeaders["Accept"]);
            Assert.Equal("Bearer k", server.LastHeaders["Authorization"]);
            Assert.Equal("sid=abc", server.LastHeaders["Cookie"]);
        }

        [Fact]
        public void DownloadsSizesAndPostsJson()
        {
            using LocalServer server = new LocalServer("0123456789");
            using WebClient client = new WebClient(TimeSpan.FromSeconds(10), server.Uri);

            Assert.True(client.DownLoadDatas(new Uri("file.bin", UriKind.Relative), out byte[] data));
            Assert.Equal("0123456789", System.Text.Encoding.UTF8.GetString(data));
            // The size is the ten-byte answer's content length.
            Assert.Equal(10, client.GetWebFileSize(server.Uri));
            Assert.Equal("0123456789", client.PostJsonString(server.Uri, "[1]"));
            Assert.Equal("[1]", server.LastBody);
            Assert.Equal("application/json", server.LastHeaders["Accept"]);
        }

        [Fact]
        public void AFailureGivesFalseMinusOneOrAnEmptyString()
        {
            Uri closed;
            // The server is disposed at once, so its port no longer answers.
            using (LocalServer server = new LocalServer()) closed = server.Uri;
            using WebClient client = new WebClient();

            Assert.False(client.DownLoadDatas(closed, out byte[] data));
            Assert.Null(data);
            Assert.Equal(-1, client.GetWebFileSize(closed));
            Assert.Equal(string.Empty, client.PostJsonString(closed, "{}"));
            using LocalServer missing = new LocalServer("no such file", 404);
            // A 404 counts as a failed download even though a body comes back.
            Assert.False(client.DownLoadDatas(missing.Uri, out _));
        }
    }
}
