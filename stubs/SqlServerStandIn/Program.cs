// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// listens for TDS clients on 127.0.0.1 and keeps each catalog in a SQLite file.
// Usage: SqlServerStandIn [--port 14330] [--data ./standin-data] [--schema FILE] [--schema CATALOG=FILE]...
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 14330;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--port": port = int.Parse(v); i++; break;
                    case "--data": Catalog.DataDir = v; i++; break;
                    case "--schema":
                        i++;
                        int eq = v.IndexOf('=');
                        if (eq > 0) Catalog.Schemas[v.Substring(0, eq)] = Path.GetFullPath(v.Substring(eq + 1));
                        else Catalog.DefaultSchema = Path.GetFullPath(v);
                        break;
                    default:
                        Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--data DIR] [--schema FILE] [--schema CATALOG=FILE]...");
                        return 2;
                }
            }
            foreach (var f in new[] { Catalog.DefaultSchema }) if (f != null && !File.Exists(f)) { Console.Error.WriteLine("standin: schema file not found: " + f); return 2; }
            foreach (var f in Catalog.Schemas.Values) if (!File.Exists(f)) { Console.Error.WriteLine("standin: schema file not found: " + f); return 2; }
            // Listens only on the loopback address, and the port defaults to 14330 rather than SQL
            // Server's usual 1433.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"standin: SQL Server stand-in listening on 127.0.0.1:{port}, data in {Path.GetFullPath(Catalog.DataDir)}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new TdsConnection(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
