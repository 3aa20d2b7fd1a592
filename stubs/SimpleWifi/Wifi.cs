// Stand-in for the SimpleWifi library (the Windows Wi-Fi adapter), which is not available here:
// the networks in range are the lines "name,password,signal" of the text file named by the
// environment variable SIMPLEWIFI_NETWORKS; without that file there is no Wi-Fi adapter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimpleWifi
{
    public class Wifi
    {
        public bool NoWifiAvailable;

        public Wifi()
        {
            NoWifiAvailable = !File.Exists(NetworksFile);
        }

        private static string NetworksFile => Environment.GetEnvironmentVariable("SIMPLEWIFI_NETWORKS") ?? "";

        /// <summary>
        /// Reads the networks file at each call, so networks can appear and vanish while it runs.
        /// </summary>
        public List<AccessPoint> GetAccessPoints()
        {
            if (!File.Exists(NetworksFile))
            {
                return new List<AccessPoint>();
            }

            return File.ReadAllLines(NetworksFile)
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Split(','))
                .Select(p => new AccessPoint(p[0].Trim(), p[1].Trim(), uint.Parse(p[2].Trim())))
                .ToList();
        }
    }
}
