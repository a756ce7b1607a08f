/*
 * Starts the SQL server in process on a free loopback port with a fresh temporary data folder and
 * the project's two schema files, and exposes its connection string as Server. The constructor
 * sets the SQL_SERVER_SERVER variable and DatabaseHandler's venue id, so later database calls in
 * this process go to that server. StandInCollection makes xUnit build one fixture for every class
 * in the "standin" collection and share it. Tests in that collection run one after another and see
 * each other's rows.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

namespace Lordalia.Tests;

// Starts the SQL Server stand-in (stubs/SqlServerStandIn) on a free port of 127.0.0.1 with the project's schema,
// and points DatabaseHandler at it through the SQL_SERVER_SERVER setting, as a run does.
public sealed class StandInFixture
{
    public const int VenueID = 1;
    public static readonly string Root = FindRoot();
    public int Port { get; }
    public string Server => $"Data Source=127.0.0.1,{Port};User ID=sa;Password=x;Encrypt=False;MultipleActiveResultSets=true";

    public StandInFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); Port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        // A new GUID-named folder gives each fixture instance its own data, so test runs never
        // share database files.
        string data = Path.Combine(Path.GetTempPath(), "lordalia-standin-" + Guid.NewGuid().ToString("N"));
        string schema = Path.Combine(Root, "013_DatabaseHandlers", "Database");
        var args = new[] { "--port", Port.ToString(), "--data", data, "--schema", Path.Combine(schema, "Lordalia.sql"),
                           "--schema", "LordaliaDirectory=" + Path.Combine(schema, "Directory.sql") };
        // A background thread keeps the blocking server from holding the test process open when
        // the run ends.
        new Thread(() => SqlServerStandIn.Program.Main(args)) { IsBackground = true }.Start();
        // Polls for up to about 10 s, 100 tries at 100 ms, until a TCP connect succeeds. If the
        // server never answers, the loop simply ends and the first query fails.
        for (int i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", Port); break; } catch (SocketException) { Thread.Sleep(100); }
        }
        Environment.SetEnvironmentVariable("SQL_SERVER_SERVER", Server);
        DatabaseHandlers.DatabaseHandler.VenueID = VenueID;
    }

    /// <summary>
    /// CallerFilePath gives this source file's compile-time path, and two levels up from its folder
    /// is the repository root.
    /// </summary>
    static string FindRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", ".."));
}

[CollectionDefinition("standin")]
public class StandInCollection : ICollectionFixture<StandInFixture> { }
