// Stand-in for SimpleWifi's AccessPoint, which is not available here: one network from the
// networks file (see Wifi.cs); connecting succeeds when the password matches the file's.
using System;
using System.Threading;

namespace SimpleWifi
{
    public class AccessPoint
    {
        /// <summary>
        /// The network the one adapter of this machine is joined to, shared by every Wifi instance.
        /// </summary>
        private static string _connectedName;
        private readonly string _password;

        internal AccessPoint(string name, string password, uint signalStrength)
        {
            Name = name;
            _password = password;
            SignalStrength = signalStrength;
        }

        public string Name { get; }

        public uint SignalStrength { get; }

        public bool IsConnected => Name.Equals(_connectedName);

        /// <summary>
        /// Leaves the current network and joins this one when the password matches.
        /// </summary>
        public bool Connect(AuthRequest request, bool overwriteProfile)
        {
            _connectedName = request.Password == _password ? Name : null;
            return IsConnected;
        }

        /// <summary>
        /// Connects on a thread-pool thread and calls back there with the result.
        /// </summary>
        public void ConnectAsync(AuthRequest request, bool overwriteProfile, Action<bool> onConnectComplete)
        {
            ThreadPool.QueueUserWorkItem(_ => onConnectComplete?.Invoke(Connect(request, overwriteProfile)));
        }

        public void DeleteProfile()
        {
            if (IsConnected)
            {
                _connectedName = null;
            }
        }
    }
}
