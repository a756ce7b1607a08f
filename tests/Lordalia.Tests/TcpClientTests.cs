/*
 * Tests TCPClient.Client against a real loopback listener. The first test runs a one-shot server
 * on a background task that reads a single chunk of up to 1024 bytes and echoes it back with an
 * "ACK:" prefix, so the expected answer is fully determined by the request. The other tests show
 * that an unreachable port yields an empty string rather than an exception, and that the
 * constructor rejects an empty host or port 0.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Lordalia.Tests;

// 005 TCPClient: a request sent to a listener on 127.0.0.1 and its whole answer read back.
public class TcpClientTests
{
    [Fact]
    public void SendData_ReturnsTheListenersAnswer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var server = Task.Run(() =>
        {
            using var socket = listener.AcceptTcpClient();
            var stream = socket.GetStream();
            var buffer = new byte[1024];
            int read = stream.Read(buffer, 0, buffer.Length);
            var reply = Encoding.ASCII.GetBytes("ACK:" + Encoding.ASCII.GetString(buffer, 0, read));
            stream.Write(reply, 0, reply.Length);
        });

        var client = new TCPClient.Client("127.0.0.1", port, "tcptest");
        string answer = client.SendData("POST|101|12.50");

        // Waits at most 5 s for the server task so a hung accept cannot stall the run.
        server.Wait(5000);
        listener.Stop();
        Assert.Equal("ACK:POST|101|12.50", answer);
    }

    [Fact]
    public void SendData_ToAClosedPort_ReturnsEmpty()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a port that was just free but now refuses connections.
        listener.Stop();

        Assert.Equal(string.Empty, new TCPClient.Client("127.0.0.1", port, "tcptest").SendData("X"));
    }

    [Fact]
    public void Constructor_RejectsAMissingHostOrPort()
    {
        Assert.Throws<ArgumentException>(() => new TCPClient.Client("", 1, "x"));
        Assert.Throws<ArgumentException>(() => new TCPClient.Client("127.0.0.1", 0, "x"));
    }
}
