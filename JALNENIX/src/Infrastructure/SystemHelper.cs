/*
 * Changes display settings. SetBrightness asks WMI to set monitor brightness on Windows 8 or
 * later. SetScale writes per-user DPI values under Control Panel\Desktop and restarts the machine
 * immediately when the value differs. The two private helpers open that same key: one reads an
 * int, which is 0 when the value is absent or not numeric, and the other writes one. Both public
 * methods swallow every exception, so a caller sees a failure only through SetScale returning
 * false.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;

namespace JALNENIX.Infrastructure
{
    public static class SystemHelper
    {
        public static void SetBrightness(int brightness)
        {
            try
            {
                // check windows version
                var osInfo = Environment.OSVersion;
                // Windows 8 is version 6.2. For example, 6.1 fails this test, while 6.3 and 10.0
                // pass.
                if (osInfo.Version.Major > 6 || osInfo.Version.Major == 6 && osInfo.Version.Minor >= 2)
                {
                    // can only be done if windows version is Win8 or higher
                    var scope = new ManagementScope(@"root\WMI");
                    var query = new SelectQuery("WmiMonitorBrightnessMethods");
                    using (var searcher = new ManagementObjectSearcher(scope, query))
                    {
                        using (var objectCollection = searcher.Get())
                        {
                            foreach (ManagementObject item in objectCollection)
                            {
                                // the value can only be an int between 0 - 100 for this method
                                item.InvokeMethod("WmiSetBrightness", new object[] { uint.MaxValue, brightness });
                                // Only the first monitor instance returned is adjusted. The
                                // uint.MaxValue argument above fills WmiSetBrightness's timeout
                                // parameter.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // unfortunately there are no good alternatives for windows 7
                // the methods used in windows 7 also doesn't work with win 8
            }
        }

        public static bool SetScale(int value)
        {
            try
            {
                // If LogPixels already equals the value, the method returns false without writing
                // the registry or restarting.
                if (GetRegistryValue("LogPixels") != value)
                {
                    SetRegistryValue("Win8DpiScaling", 1);
                    SetRegistryValue("LogPixels", value);

                    // "-r -t 00" requests a restart with no delay, so the new scaling applies
                    // after reboot.
                    Process shutdownProcess = new Process { StartInfo = { FileName = "shutdown.exe", Arguments = "-r -t 00", UseShellExecute = false, WindowStyle = ProcessWindowStyle.Minimized } };
                    shutdownProcess.Start();

                    // True means the registry was written and a restart was launched.
                    return true;
                }
            }
            catch (Exception)
            {

            }

            // Reached when the value already matched or when any step threw.
            return false;
        }

        private static int GetRegistryValue(string keyName)
        {
            var result = 0;
            var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");

            if (key != null)
            {
                var resultObj = key.GetValue(keyName);

                if (resultObj != null)
                {
                    // A value that fails to parse leaves result at 0.
                    int.TryParse(resultObj.ToString(), out result);
                }

                key.Close();
                key.Dispose();
            }

            return result;
        }

        private static void SetRegistryValue(string keyName, int value)
        {
            // The key is opened writable. If it is missing, nothing is written and no error is
            // raised.
            var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true);

            if (key != null)
            {
                key.SetValue(keyName, value);
                key.Close();
                key.Dispose();
            }
        }
    }
}
