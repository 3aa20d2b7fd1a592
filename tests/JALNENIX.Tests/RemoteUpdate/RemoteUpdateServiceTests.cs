/*
 * Runs the remote update service against a local update server that serves installers from a
 * temporary folder seeded with version 2.1.0.5. The service takes its URL and API key from
 * Res/RemoteUpdate.json while it is being built, so CreateService rewrites that file, builds the
 * service, and puts the original text back. Tests then ask for the latest version and download it,
 * with completion reported through a callback; the error cases expect an empty version and a
 * refused download.
 */
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.RemoteUpdate;
using JALNENIX.Services.RemoteUpdate.Models;
using Newtonsoft.Json;
using Stubs.UpdateServer;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace JALNENIX.Tests.RemoteUpdate
{
    /// <summary>
    /// The tests rewrite Res/RemoteUpdate.json of the output folder for a moment, so they run one at a time.
    /// </summary>
    [CollectionDefinition(nameof(RemoteUpdateSettingsCollection), DisableParallelization = true)]
    public class RemoteUpdateSettingsCollection
    {
    }

    [Collection(nameof(RemoteUpdateSettingsCollection))]
    public class RemoteUpdateServiceTests : IDisposable
    {
        /// <summary>
        /// The key the server is started with; a test passing any other key expects refusal.
        /// </summary>
        private const string ApiKey = "test-key";

        /// <summary>
        /// A random folder per test instance; xUnit creates a new instance for each test, so tests
        /// never share installers.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly UpdateServer _server;

        public RemoteUpdateServiceTests()
        {
            Directory.CreateDirectory(_folder);
            // The only installer in the folder; its text is what the download test expects to find
            // in the target.
            File.WriteAllText(Path.Combine(_folder, "IDWWindows_2.1.0.5.msi"), "installer 2.1.0.5");
            _server = new UpdateServer(_folder, ApiKey);
            // Asked for port 0; the port actually used is read back from _server.Port when the
            // settings URL is built.
            _server.Start(0);
        }

        public void Dispose()
        {
            // Stop runs here even when a test already stopped the server, as the unreachable row
            // does.
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds the service as the program does, from Res/RemoteUpdate.json, then puts the shipped file back.
        /// </summary>
        private RemoteUpdateService CreateService(string apiKey)
        {
            string settingsFile = "./Res/RemoteUpdate.json".GetResourceFilePath();
            string shipped = File.ReadAllText(settingsFile);
            // Points the service at the local server with the key under test.
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new RemoteUpdateModel { Url = $"http://127.0.0.1:{_server.Port}/api/update", ApiKey = apiKey }));
            try
            {
                return new RemoteUpdateService(new NLogLogger());
            }
            finally
            {
                // Restored in finally, so a failing constructor still leaves the shipped settings
                // in place.
                File.WriteAllText(settingsFile, shipped);
            }
        }

        [Fact]
        public async Task GetLatestVersion_ThenDownload_WritesTheServedInstaller()
        {
            var service = CreateService(ApiKey);
            string target = Path.Combine(_folder, "IDWWindows_2.1.0.5_0.msi");
            using (var completed = new ManualResetEventSlim())
            {
                Assert.Equal("2.1.0.5", await service.GetLatestVersion());
                // Download must return true, and the completion callback sets the event; the wait
                // bounds the test at 30 seconds.
                Assert.True(service.Download(target, completed.Set));
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.Equal("installer 2.1.0.5", File.ReadAllText(target));
        }

        [Fact]
        public async Task Download_ServerAnswersError_LeavesNoFileWhenTheCallbackRuns()
        {
            var service = CreateService(ApiKey);
            string target = Path.Combine(_folder, "IDWWindows_2.1.0.5_0.msi");
            bool fileAtCallback = true;
            using (var completed = new ManualResetEventSlim())
            {
                Assert.Equal("2.1.0.5", await service.GetLatestVersion());
                // The installer is gone by the time it is fetched, so the server answers 404.
                File.Delete(Path.Combine(_folder, "IDWWindows_2.1.0.5.msi"));
                // The callback records whether the target exists at that moment; false means a
                // failed download leaves no file behind.
                Assert.True(service.Download(target, () => { fileAtCallback = File.Exists(target); completed.Set(); }));
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.False(fileAtCallback);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task GetLatestVersion_RefusedOrUnreachable_GivesEmptyVersionAndNoDownload(bool unreachable)
        {
            // The false row uses a wrong key against a running server; the true row keeps the
            // right key but stops the server first.
            var service = CreateService(unreachable ? ApiKey : "wrong-key");
            if (unreachable)
            {
                _server.Stop();
            }
            Assert.Equal(string.Empty, await service.GetLatestVersion());
            // With no known version, Download returns false, so the test does not wait for any
            // callback.
            Assert.False(service.Download(Path.Combine(_folder, "IDWWindows_0_0.msi"), () => { }));
        }
    }
}
