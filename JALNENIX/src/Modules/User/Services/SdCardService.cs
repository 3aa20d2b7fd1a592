/*
 * Prepares SD cards from the desktop side. It sets the SSID and password in a card's key=value
 * "Config" file. It can restore a card by formatting it FAT32 through WMI and copying a versioned
 * resource tree onto it. It can also wipe a card that holds an ezShare configuration. The public
 * methods return null on success or a short error code, and log every exception. Config values
 * live in the shared _configs dictionary, so a read always has to come before the updates and the
 * rewrite.
 */
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace JALNENIX.Modules.User.Services
{
    public class SdCardService : ISdCardService
    {
        private readonly ILoggerFacade _loggerFacade;

        /// <summary>
        /// Holds the entries of the last Config file read. GetSettings clears it first, so values
        /// never carry over from one card to the next.
        /// </summary>
        private readonly Dictionary<string, string> _configs = new Dictionary<string, string>();

        public SdCardService(ILoggerFacade loggerFacade)
        {
            _loggerFacade = loggerFacade;
        }

        /// <summary>
        /// Returns null on success. It returns "FileNotFound" when no Config file exists on the
        /// drive, and "FailedToWrite" for any exception, including a read failure rethrown by
        /// GetSettings.
        /// </summary>
        public string SetSsid(string drive, string ssid, string password)
        {
            try
            {
                string configPath = GetConfigFile(drive);
                if (string.IsNullOrEmpty(configPath)) return "FileNotFound";

                GetSettings(configPath);

                // Existing keys are overwritten and missing ones are added, so the file always
                // ends up with both APPNETWORKKEY and APPSSID.
                UpdateConfigValue("APPNETWORKKEY", password);
                UpdateConfigValue("APPSSID", ssid);

                // Setting Archive alone clears the Hidden attribute; StreamWriter opens with
                // FileMode.Create, which Windows refuses on a hidden file.
                var fileInfo = new FileInfo(configPath) {Attributes = FileAttributes.Archive};
                using (var writer = new StreamWriter(fileInfo.FullName))
                {
                    // The file is rewritten as one [Vendor] section followed by every entry in the
                    // dictionary. Any other section headers and lines skipped during the read are
                    // not written back.
                    writer.WriteLine("[Vendor]");
                    foreach (var config in _configs) {
                        writer.WriteLine(config.Key + "=" + config.Value);
                    }
                    writer.Close();
                }

                // Hides the file again once it has been written, matching the attributes that
                // Restore gives config files.
                fileInfo.Attributes = FileAttributes.Hidden | FileAttributes.Archive;

                return null;
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, "Config::UpdateConfigFile() exception");
                return "FailedToWrite";
            }
        }

        private string GetConfigFile(string drive)
        {
            try
            {
                // The search is recursive, skips folders it may not open, and only the first match
                // is used. If nothing matches, the method returns null.
                var files = Directory.GetFiles(drive, "Config",
                    new System.IO.EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 });
                foreach (var file in files)
                {
                    return file;
                }
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"SdCardService::GetConfigFile({drive}) exception");
            }

            return null;
        }

        /// <summary>
        /// Fills _configs from the file. Example: "APPSSID=Cam1" gives key APPSSID and value Cam1,
        /// and "A=b=c" gives key A and value "b=c". Any line containing '[' is skipped, including a
        /// value that holds that character.
        /// </summary>
        private void GetSettings(string file)
        {
            try
            {
                var reader = new StreamReader(file);
                _configs.Clear();

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (line == null || line.Contains("[")) continue;
                    try
                    {
                        // The value is the text after the first '='. Lines without '=' and
                        // duplicate keys throw here and are silently dropped.
                        var data = line.Split('=', 2);
                        _configs.Add(data[0], data[1]);
                    }
                    catch (Exception e)
                    {
                    }
                }
                reader.Close();
                reader.Dispose();
            }
            catch (Exception e)
            {
                // An unread file is not rewritten: SetSsid reports the failure.
                _loggerFacade.Error(e, $"SdCardService::GetSettings({file}) exception");
                throw;
            }
        }
        
        private void UpdateConfigValue(string key, string value)
        {
            if (_configs.ContainsKey(key))
            {
                _configs[key] = value;
            }
            else
            {
                _configs.Add(key, value);
            }
        }

        /// <summary>
        /// Returns null on success, "FailedToFormat" when formatting fails, or "FailedToRestore" on
        /// any exception. Only the first character of drive is used as the letter, so "E:\" becomes
        /// "E".
        /// </summary>
        public string Restore(string drive, string version)
        {
            try
            {
                string driveLetter = "";
                if (!string.IsNullOrEmpty(drive) && drive.Length > 0)
                {
                    driveLetter = drive[0].ToString();
                }

                // An empty drive yields the letter "", and the volume query then looks for
                // DriveLetter ':' and matches nothing, which leads to "FailedToFormat".
                if (!FormatDrive(driveLetter))
                    return "FailedToFormat";

                // The fixed folder layout is created on the freshly formatted card before the
                // resource files are copied.
                Directory.CreateDirectory(driveLetter + @":\DCIM");
                Directory.CreateDirectory(driveLetter + @":\MISC");
                Directory.CreateDirectory(driveLetter + @":\MP_ROOT");
                Directory.CreateDirectory(driveLetter + @":\MP_ROOT\101ANV01");

                var filedir = ResourceFileExt.GetResourceDirectoryInfo(@"Res\SdCard\" + version);
                
                // relPos strips the resource root from each source path. Example: with root
                // C:\r\v1 and file C:\r\v1\MISC\a.bin, Substring gives "\MISC\a.bin", and the
                // target becomes "E:\MISC\a.bin".
                int relPos = filedir.FullName.Length;

                foreach (var source in filedir.GetFiles("*", SearchOption.AllDirectories))
                {
                    if (source.DirectoryName == null) continue;
                    if (!Directory.Exists(driveLetter + @":" + source.DirectoryName.Substring(relPos)))
                        Directory.CreateDirectory(driveLetter + @":" + source.DirectoryName.Substring(relPos));

                    // Overwrite is allowed, so files that share a name with anything already on
                    // the card replace it.
                    File.Copy(source.FullName, driveLetter + @":" + source.FullName.Substring(relPos), true);
                    
                }

                var directory = new DirectoryInfo(driveLetter + @":\");
                foreach (var subDir in directory.GetDirectories("*", SearchOption.AllDirectories))
                {
                    if (subDir.Name.Contains("GUPIXINF"))
                    {
                        // Assigning Hidden replaces all other attributes of the folder rather than
                        // adding to them.
                        subDir.Attributes = FileAttributes.Hidden;
                    }

                    if (subDir.Name.Contains("SD_WLAN"))
                    {
                        subDir.Attributes = FileAttributes.Hidden;
                    }

                    foreach (var file in subDir.GetFiles("*", SearchOption.AllDirectories))
                    {
                        // This is an ordinal, case-sensitive name test. Only files in subfolders
                        // are visited, because the loop starts from the root's subdirectories.
                        if (file.Name.Contains("CONFIG"))
                        {
                            file.Attributes = FileAttributes.Hidden | FileAttributes.Archive;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"SdCardService::Restore({drive}, {version}) exception");
                return "FailedToRestore";
            }

            return null;

        }

        /// <summary>
        /// Formats the first volume carrying the given drive letter. It returns false when no
        /// volume matches, when Format returns a nonzero code, or when an exception is thrown.
        /// </summary>
        private bool FormatDrive(string driveLetter)
        {
            try
            {
                using (ManagementObjectSearcher disk = new ManagementObjectSearcher($"SELECT * FROM Win32_Volume WHERE DriveLetter='{driveLetter}:'"))
                using (ManagementObjectCollection volumes = disk.Get())
                foreach (ManagementObject d in volumes)
                {
                    // Arguments follow the Win32_Volume Format order: file system, quick format,
                    // cluster size, label, compression. Only the first volume is formatted, and
                    // its return code 0 means success.
                    var result = d.InvokeMethod("Format", new object[]
                    {
                        "FAT32" /* File System Type */, 
                        true /* Quick Format */,
                        32768 /* Cluster Size - 32k */, 
                        "" /* Label */, 
                        false /* EnableCompression */
                    });
                    return Convert.ToUInt32(result) == 0;
                }
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"SdCardService::FormatDrive({driveLetter}) exception");
            }

            return false;
        }

        /// <summary>
        /// Acts only when the root holds a file named exactly "ezshare.cfg". That file and every
        /// top-level subfolder are deleted recursively, while other root files stay.
        /// </summary>
        public bool FormatEzShareDrive(string drive)
        {
            try
            {
                var directory = new DirectoryInfo(drive);
                foreach (var file in directory.GetFiles())
                {
                    if (!file.Name.Equals("ezshare.cfg")) continue;
                    File.Delete(file.FullName);
                    foreach (var subDir in directory.GetDirectories())
                    {
                        try
                        {
                            Directory.Delete(subDir.FullName, true);
                        }
                        catch (Exception e)
                        {
                            // A folder that cannot be deleted is logged and skipped, and the
                            // method still returns true.
                            _loggerFacade.Error(e, $"SdCardService::FormatEzShareDrive::DeleteDirectory({subDir}) exception");
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"SdCardService::FormatEzShareDrive({drive}) exception");
            }

            return false;
        }
    }
}
