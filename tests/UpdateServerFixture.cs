using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TelnedexUpdater.Tests
{
    /// <summary>Starts the update-server stand-in of stubs/UpdateServer for the tests that reach it.</summary>
    public class UpdateServerFixture : IDisposable
    {
        readonly Process server;

        public UpdateServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // If the script is never found, the climb passes the root: GetDirectoryName gives null
            // and Path.Combine then throws.
            while (!File.Exists(Path.Combine(root, "stubs", "UpdateServer", "update_server.py")))
            {
                root = Path.GetDirectoryName(root);
            }
            Folder = Path.Combine(root, "stubs", "UpdateServer");
            ReportsFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "stubs/UpdateServer/update_server.py --reports " + ReportsFile) { WorkingDirectory = root, UseShellExecute = false });
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 18080).Close();
                    new TcpClient("127.0.0.1", 18021).Close();
                    return;
                }
                catch (SocketException) when (tries < 100 && !server.HasExited)
                {
                    // Retries every 100 ms. After 100 failures (about 10 s), or once the server
                    // has exited, the catch filter is false, so the SocketException escapes and
                    // the fixture fails.
                    Thread.Sleep(100);
                }
            }
        }

        public string Folder { get; private set; }

        public string ReportsFile { get; private set; }

        public void Dispose()
        {
            server.Kill();
            File.Delete(ReportsFile);
        }
    }

    /// <summary>
    /// Tests tagged with this collection name share one fixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [CollectionDefinition("update server")]
    public class UpdateServerCollection : ICollectionFixture<UpdateServerFixture>
    {
    }
}
