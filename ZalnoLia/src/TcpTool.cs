/*
 * Blocking socket helpers for a framed UTF-8 string exchange. SendObject writes a '#' marker, the
 * payload length twice as big-endian 32-bit integers, and then the bytes. ReceiveObject skips
 * input up to the next '#', reads the eight length bytes with Receive, requires both copies to
 * agree and be positive, and then reads the payload with ReceiveChunked. The TcpClient overloads
 * forward to the Socket versions, and a peer that closes mid-read ends in an exception.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZalnoLia
{
    public static class TcpTool
    {
        #region Client

        public static void Send(this TcpClient client, Byte[] bts)
        {
            client.Client.Send(bts);
        }

        public static Byte[] Receive(this TcpClient client, int len)
        {
            return Receive(client.Client, len);
        }


        public static void SendObject(this TcpClient client, string pms)
        {
            SendObject(client.Client, pms);
        }

        public static string ReceiveObject(this TcpClient client)
        {
            return ReceiveObject(client.Client);
        }

        public static void ClearReceive(this TcpClient client, char ch)
        {
            ClearReceive(client.Client, ch);
        }
        #endregion

        #region Server
        /// <summary>
        /// Loops until len bytes arrive; a zero-byte read means the peer closed, and the shortfall
        /// then throws.
        /// </summary>
        public static Byte[] Receive(this Socket client, int len)
        {
            int ind = 0;
            int rd = 0;
            var bts = new Byte[len];
            while (ind < len && (rd = client.Receive(bts, ind, len - ind, SocketFlags.None)) > 0)
            {
                ind += rd;
            }
            if (ind < len)
            {
                throw new Exception("连接已断开");
            }
            return bts;
        }

        public static void SendObject(this Socket client, string pms)
        {
            var dtsbts = Encoding.UTF8.GetBytes(pms);
            // A 300-byte payload gets the header 23 00 00 01 2C 00 00 01 2C.
            var hbts = new Byte[9];
            hbts[0] = (byte)'#';
            hbts[1] = (byte)(dtsbts.Length >> 24);
            hbts[2] = (byte)(dtsbts.Length >> 16);
            hbts[3] = (byte)(dtsbts.Length >> 8);
            hbts[4] = (byte)(dtsbts.Length);
            hbts[5] = (byte)(dtsbts.Length >> 24);
            hbts[6] = (byte)(dtsbts.Length >> 16);
            hbts[7] = (byte)(dtsbts.Length >> 8);
            hbts[8] = (byte)(dtsbts.Length);
            client.Send(hbts);
            client.Send(dtsbts);
        }

        public static string ReceiveObject(this Socket client)
        {
            client.ClearReceive('#');
            var hbts = client.Receive(8);
            var b = hbts[0] << 24 | hbts[1] << 16 | hbts[2] << 8 | hbts[3];
            var e = hbts[4] << 24 | hbts[5] << 16 | hbts[6] << 8 | hbts[7];
            // A mismatch means the reader is misaligned; lengths below 1 are refused, so an empty
            // string sent by SendObject makes this throw.
            if (b != e || b < 1)
            {
                throw new Exception("参数长度错误");
            }
            hbts = ReceiveChunked(client, b);
            return Encoding.UTF8.GetString(hbts);
        }

        private static Byte[] ReceiveChunked(Socket client, int len)
        {
            using (var ms = new MemoryStream())
            {
                // The buffer holds at most 8192 bytes, so a large declared length is not allocated
                // up front.
                var buf = new Byte[Math.Min(len, 8192)];
                int rd;
                // Each read is capped at what remains, which leaves the bytes of any following
                // frame in the socket.
                while (ms.Length < len && (rd = client.Receive(buf, 0, (int)Math.Min(buf.Length, len - ms.Length), SocketFlags.None)) > 0)
                {
                    ms.Write(buf, 0, rd);
                }
                if (ms.Length < len)
                {
                    throw new Exception("连接已断开");
                }
                return ms.ToArray();
            }
        }

        public static void ClearReceive(this Socket client, char ch)
        {
            Byte[] bb = new Byte[1];
            int rd;
            while ((rd = client.Receive(bb, SocketFlags.None)) < 1 || bb[0] != ch)
            {
                // Receive gives 0 only once the peer has closed the connection.
                if (rd < 1)
                {
                    throw new Exception("连接已断开");
                }
                // Runs once for each skipped non-marker byte, so 100 stray bytes cost about one
                // second.
                Thread.Sleep(10);
            }
        }
        #endregion

    }
}
