using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ZalnoLia.Tests
{
    /// <summary>
    /// An HttpListener on a free loopback port that answers every request with Answer and the
    /// status, and keeps the last request's headers and body.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Each request gets the same Answer and Status; only the last request's headers and body
        /// are kept, so a test reads them right after the call it checks.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();

        public LocalServer(string answer = "done", int status = 200)
        {
            // Binding to port 0 lets the system pick a free loopback port; the probe is stopped so
            // the listener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Uri = new Uri($"http://127.0.0.1:{port}/");
            this.Answer = answer;
            this.Status = status;
            this.listener.Prefixes.Add(this.Uri.AbsoluteUri);
            this.listener.Start();
            Task.Run(this.Serve);
        }

        public Uri Uri { get; }

        public string Answer { get; }

        public int Status { get; }

        public WebHeaderCollection LastHeaders { get; private set; }

        public string LastBody { get; private set; }

        private async Task Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Dispose closes the listener, which makes this wait throw and ends the loop.
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                this.LastHeaders = (WebHeaderCollection)context.Request.Headers;
                this.LastBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] data = System.Text.Encoding.UTF8.GetBytes(this.Answer);
                context.Response.StatusCode = this.Status;
                // The length is set before the body is written, so a ten-byte answer such as
                // "0123456789" reports a size of 10.
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => this.listener.Close();
    }
}
