using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ZalnoLia.Tests
{
    public sealed class TcpToolTests : IDisposable
    {
        private readonly TcpClient client = new TcpClient();

        private readonly TcpClient server;

        /// <summary>
        /// A connected loopback pair; the listener is needed only for the one accept and is then
        /// stopped.
        /// </summary>
        public TcpToolTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            this.server = listener.AcceptTcpClient();
            listener.Stop();
        }

        public void Dispose()
        {
            this.client.Dispose();
            this.server.Dispose();
        }

        [Fact]
        public void ObjectsGoBothWaysAtAnyLength()
        {
            // 2000 repeats of an 11-character string give 22,000 characters of mixed multi-byte
            // text, so one object spans many reads.
            string big = string.Concat(Enumerable.Repeat("壁纸wallpaper", 2000));

            // Both objects are sent before either is read, so the receiver must split them by
            // their own framing.
            this.client.SendObject("hello");
            this.client.SendObject(big);
            this.server.SendObject("back");

            Assert.Equal("hello", this.server.ReceiveObject());
            Assert.Equal(big, this.server.ReceiveObject());
            Assert.Equal("back", this.client.ReceiveObject());
        }

        [Fact]
        public void ReceiveObjectSkipsToTheMarkerAndRefusesALengthThatDiffersOrIsZero()
        {
            // Bytes before the marker are skipped.
            this.client.Send(Encoding.ASCII.GetBytes("noise"));
            this.client.SendObject("ok");
            // A marker followed by two lengths that disagree, which is refused.
            this.client.Send(new byte[] { (byte)'#', 0, 0, 0, 2, 0, 0, 0, 3 });
            // An empty object announces a zero length, which is refused as well.
            this.client.SendObject(string.Empty);

            Assert.Equal("ok", this.server.ReceiveObject());
            Assert.Equal("参数长度错误", Assert.Throws<Exception>(() => this.server.ReceiveObject()).Message);
            Assert.Throws<Exception>(() => this.server.ReceiveObject());
        }

        [Fact]
        public void ReceiveObjectFailsOnceThePeerHasClosed()
        {
            // Five of the ten bytes announced, then the peer closes.
            this.client.Send(new byte[] { (byte)'#', 0, 0, 0, 10, 0, 0, 0, 10 });
            this.client.Send(Encoding.ASCII.GetBytes("hello"));
            this.client.Client.Shutdown(SocketShutdown.Send);

            Assert.Equal("连接已断开", Assert.Throws<Exception>(() => this.server.ReceiveObject()).Message);
            // The second call runs on a task with a time limit, so a read that blocks on the
            // closed stream fails the test instead of hanging it.
            Task<Exception> next = Task.Run(() => Record.Exception(() => this.server.ReceiveObject()));
            Assert.True(next.Wait(5000));
            Assert.Equal("连接已断开", next.Result.Message);
        }
    }
}
