/*
 * Starts SqlServer.exe under mono for each test and kills it on Dispose. The static constructor
 * fixes one free loopback port and one DSN file for the whole run, so test parallelization is
 * turned off below to keep two servers from needing the same port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConvertToUnicodeDB.Tests
{
    /// <summary>
    /// The SQL Server stand-in, started afresh from its sample for one test; all tests reach it
    /// through the DSN TxCRMDB of one DSN file, on one free port
    /// </summary>
    class StandIn : IDisposable
    {
        public const string ConnectionString = "DSN=TxCRMDB;UID=dbadmin;PWD=Secret123";
        static readonly int port;
        Process server;

        static StandIn()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string ini = Path.Combine(Path.GetTempPath(), "ConvertToUnicodeDB.Tests." + port + ".ini");
            File.WriteAllText(ini, "[TxCRMDB]\nDriver = FreeTDS\nServer = 127.0.0.1\nPort = " + port + "\nTDS_Version = 7.1\n");
            // ODBCINI points unixODBC at this file, where the FreeTDS driver finds the DSN and its
            // port.
            Environment.SetEnvironmentVariable("ODBCINI", ini);
        }

        public StandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} dbadmin Secret123 \"{2}\"",
                Path.Combine(dir, "SqlServer.exe"), port, Path.Combine(dir, "sample.sql")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks until the server prints its first line, taken as the sign that it is ready.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // WaitForExit frees the port before the next test starts another server.
            server.Kill();
            server.WaitForExit();
        }
    }
}
