using MelleZo;
using System;
using System.IO;
using Xunit;

namespace MelleZo.Tests
{
    // Starts the server stand-in on 127.0.0.1:8046 with a fresh SQLite file and points the program's settings at it.
    public class AppFixture : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "mellezo-tests-" + Guid.NewGuid().ToString("N"));
        readonly Microsoft.AspNetCore.Builder.WebApplication _server;

        public AppFixture()
        {
            Directory.CreateDirectory(_dir);
            // The settings file is set before the server starts and before any settings are read,
            // so saved settings go into the temp folder and are deleted with it.
            Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_FILE", Path.Combine(_dir, "settings.json"));
            // MELLEZO_TEST_IP (another loopback address) lets several test runs share the machine
            var ip = Environment.GetEnvironmentVariable("MELLEZO_TEST_IP") ?? "127.0.0.1";
            _server = MelleZo.Server.ServerHost.Start(Path.Combine(_dir, "server.db"), $"http://{ip}:8046");
            AppManager.IP_Server = ip;
            AppManager.IP_EFatture = ip;
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, so it no longer uses server.db
            // while the folder is removed.
            _server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(_dir, true);
        }
    }

    /// <summary>
    /// Classes marked [Collection("App")] share one fixture, one server and one database. xUnit
    /// does not run tests in the same collection in parallel.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
