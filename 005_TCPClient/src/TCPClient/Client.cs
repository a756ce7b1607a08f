/*
 * Sends a string to a TCP server and returns the reply, opening a new connection for each request.
 * SendData calls connect to open the socket with long timeouts, writes the ASCII bytes, reads
 * until the server closes its side, then calls CloseConnections. The TcpClient and NetworkStream
 * fields hold the connection for the duration of one call only. Each send, receive and failure
 * goes to a Logger, with sizes rendered by formatBytes after removeNullBytes trims trailing zeros.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;

#endregion

namespace TCPClient
{
    public class Client
    {
        private TcpClient mTcpClient;
        private NetworkStream mNetStream;
        private Logger mLogger;
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// False before the first SendData, since mTcpClient is only created in connect.
        /// </summary>
        public bool Connected => (mTcpClient != null) && mTcpClient.Connected;

        public Client(string pHost, int pPort, string pLogFileName, string pLogSubFolder = "")
        {
            if (string.IsNullOrEmpty(pHost))
                throw new ArgumentException("Host must be declared !");

            // Only zero and negative ports are rejected here; any other value is passed on to
            // TcpClient.Connect.
            if (pPort <= 0)
                throw new ArgumentException("Port may not be <= 0 !");
            Host = pHost;
            Port = pPort;

            mLogger = new Logger(pLogFileName, pLogSubFolder);
        }

        public void WriteLog(string pMessage, Exception pEx = null)
        {
            mLogger.WriteLog(pMessage, pEx);
        }

        /// <summary>
        /// Both timeouts are in milliseconds. With a debugger attached they become 0, which
        /// TcpClient treats as no timeout, so pausing in the debugger does not make reads or writes
        /// fail. The 1024-byte receive buffer also sets the chunk size SendData reads with.
        /// </summary>
        bool connect(int pReceiveTimeout = 5000, int pSendTimeout = 5000)
        {
            mTcpClient = new TcpClient(System.Net.Sockets.AddressFamily.InterNetwork)
            {
                ReceiveTimeout = Debugger.IsAttached ? 0 : pReceiveTimeout,
                SendTimeout = Debugger.IsAttached ? 0 : pSendTimeout,
                ReceiveBufferSize = 1024,
                SendBufferSize = 1024
            };
            mTcpClient.Connect(Host, Port);

            if (!mTcpClient.Connected)
                throw new Exception($"Connection to {Host}:{Port} Failed !");

            mNetStream = mTcpClient.GetStream();

            if (!mNetStream.CanWrite || !mNetStream.CanRead)
            {
                if (!mNetStream.CanWrite)
                    throw new Exception("You cannot write data to this stream.");

                if (!mNetStream.CanRead)
                    throw new Exception("You cannot read data from this stream.");
            }

            return mTcpClient.Connected;
        }

        public string SendData(string pString)
        {
            var vRecieved = string.Empty;
            try
            {
                // 60000 * 60 gives a receive timeout of 3,600,000 ms (one hour), and 2000 * 60
                // gives a send timeout of 120,000 ms (two minutes).
                connect(60000 * 60, 2000 * 60);
                var vBuffer = Encoding.ASCII.GetBytes(pString);
                mNetStream.Write(vBuffer, 0, vBuffer.Length);
                mLogger.WriteLog("SENT (" + formatBytes(vBuffer) + ") : " + pString);
                var vBytes = new Byte[mTcpClient.ReceiveBufferSize];
                int vBytesRead = 0;

                using (MemoryStream vMs = new MemoryStream())
                {
                    // Read returns 0 only when the server closes its side, so the loop collects
                    // the whole reply in 1024-byte chunks. If the server keeps the connection
                    // open, the loop waits until the receive timeout ends it with an exception.
                    while ((vBytesRead = mNetStream.Read(vBytes, 0, vBytes.Length)) > 0)
                        vMs.Write(vBytes, 0, vBytesRead);

                    if (vMs.Length > 0)
                        vRecieved = Encoding.ASCII.GetString(vMs.ToArray(), 0, (int) vMs.Length);
                }
                mLogger.WriteLog("RECIEVED (" + formatBytes(vBytes) + ") : " + vRecieved);
                CloseConnections();
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout, is logged and the connection closed. The
                // method then returns an empty string unless the reply had already been decoded.
                CloseConnections(ex);
            }

            return vRecieved;
        }

        public void CloseConnections(Exception ex = null)
        {
            if (ex != null)
                mLogger.WriteLog(ex.GetType().ToString(), ex);
            mNetStream?.Close();
            mTcpClient?.Close();
        }

        enum Size
        {
            KB = 1024,
            MB = 1048576,
            GB = 1073741824
        }

        /// <summary>
        /// Trims trailing zero bytes only: [65, 66, 0, 0] becomes [65, 66], an all-zero array
        /// becomes empty, and zeros in the middle are kept.
        /// </summary>
        private byte[] removeNullBytes(byte[] pBytes)
        {
            if (pBytes.Length == 0)
            {
                return pBytes;
            }

            int vEnd = pBytes.Length - 1;

            while (pBytes[vEnd] == 0)
            {
                --vEnd;
                if (vEnd < 0)
                {
                    return new byte[0];
                }
            }

            byte[] vBytes = new byte[vEnd + 1];
            Array.Copy(pBytes, vBytes, vEnd + 1);

            return vBytes;
        }

        /// <summary>
        /// Picks the largest unit the trimmed length reaches and divides by it: 1536 bytes gives
        /// 1536 / 1024 = 1.5, printed as "1.5 KB", while 500 bytes stays "500 Bytes".
        /// </summary>
        private string formatBytes(byte[] pBytes)
        {
            pBytes = removeNullBytes(pBytes);
            double vSize = pBytes.Length;

            string vFormattedSize = string.Empty;
            if (vSize >= (double) Size.GB) //GigaBytes
                vFormattedSize =
                    string.Format("{0:##.####}", (vSize / (double) Size.GB)) + " GB";
            else if (vSize >= (double) Size.MB) //MegaBytes
                vFormattedSize =
                    string.Format("{0:##.####}", (vSize / (double) Size.MB)) + " MB";
            else if (vSize >= (double) Size.KB) //KiloBytes
                vFormattedSize =
                    string.Format("{0:##.####}", (vSize / (double) Size.KB)) + " KB";
            else
                vFormattedSize =
                    //Bytes
                    string.Format("{0}", vSize) + " Bytes";

            return vFormattedSize;
        }
    }
}
