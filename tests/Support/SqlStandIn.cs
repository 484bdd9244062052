using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace EVMETOR.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServerStandIn) on the port that tests/App.config's connection
    /// strings name, for the tests that reach the database, and reads what it logged.
    /// </summary>
    public sealed class SqlStandIn : IDisposable
    {
        public const int Port = 14339;
        private readonly Process _process;
        public string LogPath { get; }

        public SqlStandIn()
        {
            // before any test of the collection touches System.Web (see TestSession)
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TestSession).TypeHandle);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EVMETOR.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(root, "stubs", "SqlServerStandIn", "bin", "Debug", "net48", "SqlServerStandIn.exe");
            LogPath = Path.Combine(Path.GetTempPath(), "sql-standin-tests-" + Guid.NewGuid().ToString("N") + ".log");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {Port} --log \"{LogPath}\"") { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("the SQL Server stand-in did not start: " + exe);
        }

        /// <summary>What the stand-in logged so far: one entry per statement, with its parameter values.</summary>
        public string Log()
        {
            if (!File.Exists(LogPath)) return string.Empty;
            using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>What the stand-in logged while <paramref name="action"/> ran.</summary>
        public string LogOf(Action action)
        {
            int before = Log().Length;
            action();
            Thread.Sleep(50);
            return Log().Substring(before);
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }

    [CollectionDefinition("sql")]
    public class SqlCollection : ICollectionFixture<SqlStandIn> { }
}
