using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.EZShare;
using JALNENIX.Services.EZShare.Models;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using Xunit;

namespace JALNENIX.Tests.WifiCards
{
    [Collection("WifiCards")]
    public class EZShareTests : WifiCardTest
    {
        private readonly ILoggerFacade _logger = new NLogLogger();

        public EZShareTests()
        {
            // The long interval keeps the next pass asleep until the service is stopped.
            WriteSettings(Server.Url, 600000);
        }

        private void WriteSettings(string url, int pollingInterval)
        {
            var settings = new EZShareSettings { Enabled = true, PollingInterval = pollingInterval, Ssid = "CardNet", WifiPassword = "secret", Url = url, SessionFolder = SessionDir };
            File.WriteAllText("./Res/EZShareSettings.json".GetResourceFilePath(), JsonConvert.SerializeObject(settings));
        }

        private static string Job(string src)
        {
            // Builds one print-order job in the card's text format with CRLF line endings; src is
            // written as given, so a test can name paths such as ../DCIM/... that lead from MISC
            // into DCIM.
            return $"[JOB]\r\nPRT PID = 001\r\nPRT TYP = STD\r\nPRT QTY = 001\r\nIMG FMT = EXIF2 -J\r\n<IMG SRC = \"{src}\">\r\n";
        }

        [Fact]
        public async Task OnePass_CopiesThePrintOrderAndDownloadsTheOrderedPictures()
        {
            // Three jobs name the pictures newest first; the job for IMG_0003 uses a mixed "/..\\"
            // path, and the final asserts show which pictures arrive.
            AddCardFile("MISC/AUTPRINT.MRK", "[HDR]\r\nGEN REV = 01.10\r\nGEN CRT = \"CAMERA\" -01.00\r\nGEN DTM = 2021:03:15:22:37:10\r\n"
                + Job("../DCIM/100CANON/..\\IMG_0003.JPG") + Job("../DCIM/100CANON/IMG_0002.JPG") + Job("../DCIM/100CANON/IMG_0001.JPG"));
            AddCardFile("DCIM/100CANON/IMG_0001.JPG", "card 1");
            AddCardFile("DCIM/100CANON/IMG_0002.JPG", "card 2");
            AddCardFile("DCIM/100CANON/IMG_0003.JPG", "card 3");
            var ordered = Path.Combine(SessionDir, "IMG_0001.JPG");
            // IMG_0002 already exists in the session folder with different text, and the last
            // assert shows the pass leaves it unchanged.
            File.WriteAllText(Path.Combine(SessionDir, "IMG_0002.JPG"), "session 2");
            var service = new EZCardService(new EzAutoDownloadService(_logger), _logger);

            service.StartService();
            try
            {
                // Waits until the card reports connected and IMG_0001 holds the card's content,
                // within WaitFor's limit.
                await WaitFor(() => service.Status.IsConnected && File.Exists(ordered) && File.ReadAllText(ordered) == "card 1");
            }
            finally
            {
                // Stopped in finally, so the service's polling ends even when the wait fails.
                service.StopService();
            }

            // Ordinal order puts upper-case names before "autprint.mrk"; the order file is stored
            // under a lower-case name, and IMG_0003 is absent.
            Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0002.JPG", "autprint.mrk" },
                Directory.GetFiles(SessionDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("session 2", File.ReadAllText(Path.Combine(SessionDir, "IMG_0002.JPG")));
        }

        [Fact]
        public async Task APassWaitingOnTheCard_KeepsTheNextPassFromStarting()
        {
            // A card that takes the request for the print order and does not answer yet.
            var card = new TcpListener(IPAddress.Loopback, 0);
            card.Start();
            // The port comes from the listener's endpoint because it was bound to port 0; the
            // short interval of 50 makes later passes due soon if nothing holds them back.
            WriteSettings("http://127.0.0.1:" + ((IPEndPoint)card.LocalEndpoint).Port, 50);
            var service = new EZCardService(new EzAutoDownloadService(_logger), _logger);
            var laterRequests = 0;

            service.StartService();
            try
            {
                // Accepts the first request and keeps the connection open without answering,
                // giving up after 10 seconds.
                using (await card.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    // A second of waiting gives later passes time to connect; each pending
                    // connection is then accepted, counted and dropped.
                    await Task.Delay(1000);
                    for (; card.Pending(); laterRequests++)
                    {
                        card.AcceptTcpClient().Dispose();
                    }
                }
            }
            finally
            {
                service.StopService();
                card.Stop();
            }

            // Zero means no later pass reached the card while the first one was still waiting.
            Assert.Equal(0, laterRequests);
        }

        [Theory]
        [InlineData("NoSuchCard", "secret", WiFiTestStatus.NoAccessPoint)]
        [InlineData("CardNet", "wrong", WiFiTestStatus.InvalidPassword)]
        [InlineData("CardNet", "secret", WiFiTestStatus.Connected)]
        public async Task TestWifiConnectionSettings_ReportsTheOutcome(string ssid, string password, WiFiTestStatus expected)
        {
            var service = new EZCardService(new EzAutoDownloadService(_logger), _logger);
            var result = new TaskCompletionSource<WiFiTestStatus>();

            service.TestWifiConnectionSettings(ssid, password, result.SetResult);

            Assert.Equal(expected, await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task SdCardScreen_SavesTypedCredentialsOnlyOnceTheConnectionTestPasses()
        {
            var appLanguagesService = new AppLanguagesService(null);
            appLanguagesService.SetCurrentLanguage("en-US");
            var service = new EZCardService(new EzAutoDownloadService(_logger), _logger);
            var viewModel = new SdCardViewModel(null, appLanguagesService, null, null, null, service, null);
            var settingsFile = "./Res/EZShareSettings.json".GetResourceFilePath();
            // Snapshot taken before any attempt, to show that the failed attempt leaves the file
            // unchanged.
            var settings = File.ReadAllText(settingsFile);

            viewModel.TextBoxControlViewModelSsid.Message = "CardNet";
            viewModel.TextBoxControlViewModelPassword.Message = "wrong";
            viewModel.SetEzShareCommand.Execute(null);
            // The button comes back once the retries have all failed.
            await WaitFor(() => viewModel.CanSetEzShare);
            // The error flag and the file are checked only once the button is back.
            Assert.True(viewModel.ShowError);
            Assert.Equal(settings, File.ReadAllText(settingsFile));

            // OtherNet with its listed password "other" should pass the connection test and be
            // saved.
            viewModel.TextBoxControlViewModelSsid.Message = "OtherNet";
            viewModel.TextBoxControlViewModelPassword.Message = "other";
            viewModel.SetEzShareCommand.Execute(null);
            // Waits on the file itself, because the save happens after the test command has
            // returned.
            await WaitFor(() => File.ReadAllText(settingsFile).Contains("OtherNet"));
            Assert.True(viewModel.ShowSuccess);
            var saved = JsonConvert.DeserializeObject<EZShareSettings>(File.ReadAllText(settingsFile));
            Assert.Equal(("OtherNet", "other"), (saved.Ssid, saved.WifiPassword));
        }

        [Fact]
        public async Task AutoDownload_KeepsTheNewestPicturesWithinTheCap_AndDropsThoseGoneFromTheCard()
        {
            // Modification times one minute apart make IMG_0003 the newest and IMG_0001 the
            // oldest.
            AddCardFile("DCIM/100CANON/IMG_0001.JPG", "card 1", new DateTime(2021, 3, 15, 10, 0, 0));
            AddCardFile("DCIM/100CANON/IMG_0002.JPG", "card 2", new DateTime(2021, 3, 15, 10, 1, 0));
            AddCardFile("DCIM/100CANON/IMG_0003.JPG", "card 3", new DateTime(2021, 3, 15, 10, 2, 0));
            var local = "./EzShareImages/100CANON".GetResourceDirectoryInfo().FullName;
            var service = new EzAutoDownloadService(_logger);
            // Cap of two: of the three card pictures, the two newest, IMG_0002 and IMG_0003, are
            // kept.
            service.SetMaxNumberDownloadImages(2);
            try
            {
                await Pass(service);
                Assert.Equal(new[] { "IMG_0002.JPG", "IMG_0003.JPG" }, Directory.GetFiles(local).Select(Path.GetFileName).OrderBy(n => n));
                var image = service.GetImage(Path.Combine(local, "IMG_0003.JPG"));
                // CreatedDate holds the card file's time as digits from year down to milliseconds,
                // matching the time set for IMG_0003.
                Assert.Equal("20210315100200000", image.CreatedDate);
                Assert.True(image.NewImage);

                // With IMG_0003 gone from the card, the next pass drops its local copy and, with
                // room under the cap again, fetches IMG_0001.
                File.Delete(Path.Combine(CardDir, "DCIM/100CANON/IMG_0003.JPG"));
                await Pass(service);
                Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0002.JPG" }, Directory.GetFiles(local).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Null(service.GetImage(Path.Combine(local, "IMG_0003.JPG")));
            }
            finally
            {
                // Runs even if an assert fails, because the local folder lies under the output
                // folder rather than the temp folder.
                service.DeleteAllImages();
            }
        }

        /// <summary>
        /// One auto-download pass, in EZCardService's order.
        /// </summary>
        private static async Task Pass(EzAutoDownloadService service)
        {
            // Lists the card, removes local pictures no longer listed, then downloads those the
            // cap selects.
            var images = service.GetImages();
            service.RemoveImages(images);
            await service.DownloadImages(service.GetDownloadImages(images));
        }
    }
}
