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
            client.Cookie.Add(server.Uri, new Cookie("sid", "abc"));

            string answer = client.WxPostJsonString(server.Uri, "{\"a\":1}", "Bearer k");

            Assert.Equal("{\"ok\":1}", answer);
            Assert.Equal("{\"a\":1}", server.LastBody);
            Assert.Equal("t1", server.LastHeaders["X-Trace"]);
            Assert.Equal("application/json", server.LastHeaders["Accept"]);
            Assert.Equal("Bearer k", server.LastHeaders["Authorization"]);
            Assert.Equal("sid=abc", server.LastHeaders["Cookie"]);
        }
    }
}
