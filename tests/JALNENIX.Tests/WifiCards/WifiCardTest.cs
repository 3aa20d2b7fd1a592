using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CardServer;
using JALNENIX.Services.Extensions;
using Xunit;

namespace JALNENIX.Tests.WifiCards
{
    /// <summary>
    /// These tests set the Wi-Fi stand-in's environment variable and write settings into the
    /// output's Res folder, so they run alone.
    /// </summary>
    [CollectionDefinition("WifiCards", DisableParallelization = true)]
    public class WifiCardsCollection
    {
    }

    /// <summary>
    /// A card folder served by the stand-in card server, the networks "CardNet" (password
    /// "secret") and "OtherNet" in range, and an empty session folder; the Res settings files and
    /// the environment are restored afterwards.
    /// </summary>
    public abstract class WifiCardTest : IDisposable
    {
        private static readonly string[] SettingsFiles = { "./Res/EZShareSettings.json", "./Res/FlashAirSettings.json" };
        /// <summary>
        /// Null marks a file that was absent, so Dispose deletes it instead of writing it back.
        /// </summary>
        private readonly Dictionary<string, string> _savedFiles = new Dictionary<string, string>();
        /// <summary>
        /// Read before the constructor changes the variable, so Dispose can restore the earlier
        /// value, including null, which removes it.
        /// </summary>
        private readonly string _savedNetworks = Environment.GetEnvironmentVariable("SIMPLEWIFI_NETWORKS");
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "wifi-" + Guid.NewGuid().ToString("N"));
        protected readonly string CardDir;
        protected readonly string SessionDir;
        protected readonly WifiCardServer Server;

        protected WifiCardTest()
        {
            foreach (var name in SettingsFiles)
            {
                var path = name.GetResourceFilePath();
                _savedFiles[path] = File.Exists(path) ? File.ReadAllText(path) : null;
            }

            CardDir = Directory.CreateDirectory(Path.Combine(TempDir, "card")).FullName;
            SessionDir = Directory.CreateDirectory(Path.Combine(TempDir, "session")).FullName;
            var networks = Path.Combine(TempDir, "networks.txt");
            // One network per line: name, password and a third field.
            File.WriteAllText(networks, "CardNet,secret,70\nOtherNet,other,90\n");
            Environment.SetEnvironmentVariable("SIMPLEWIFI_NETWORKS", networks);
            Server = new WifiCardServer(CardDir);
            Server.Start();
        }

        protected void AddCardFile(string path, string content, DateTime? time = null)
        {
            var file = Path.Combine(CardDir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            if (time.HasValue)
            {
                // Sets the modification time so that tests can order card files by age.
                File.SetLastWriteTime(file, time.Value);
            }
        }

        protected static async Task WaitFor(Func<bool> condition)
        {
            // Up to 100 checks 100 ms apart, about ten seconds, stopping early once the condition
            // holds.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            // The condition is checked once more, so a timeout fails with an assertion instead of
            // returning quietly.
            Assert.True(condition());
        }

        public void Dispose()
        {
            Server.Stop();
            Environment.SetEnvironmentVariable("SIMPLEWIFI_NETWORKS", _savedNetworks);
            foreach (var saved in _savedFiles)
            {
                if (saved.Value == null)
                {
                    File.Delete(saved.Key);
                }
                else
                {
                    File.WriteAllText(saved.Key, saved.Value);
                }
            }

            // Removes the card, session and networks files together.
            Directory.Delete(TempDir, true);
        }
    }
}
