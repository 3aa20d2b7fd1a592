using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JALNENIX.Services.Extensions;
using Xunit;

namespace JALNENIX.Tests.Program.Services
{
    /// <summary>
    /// The program's settings services write their files and backups into the output's Res
    /// folder, so these tests run one at a time.
    /// </summary>
    [CollectionDefinition(nameof(ProgramFilesCollection), DisableParallelization = true)]
    public class ProgramFilesCollection
    {
    }

    /// <summary>
    /// Removes the files the services write (none of them is shipped) before and after each
    /// test, after waiting for the backup copies the services make in the background.
    /// </summary>
    [Collection(nameof(ProgramFilesCollection))]
    public abstract class ProgramFilesTest : IDisposable
    {
        private static readonly string[] WrittenFiles =
        {
            "Settings.json", "Brand_User.json", "SDCard.json", "ColorAdjustment.json", "UserSettings_User.json", "CustomTemplates.json"
        };

        private readonly Dictionary<string, string> _writtenByTest = new Dictionary<string, string>();

        protected ProgramFilesTest()
        {
            DeleteWrittenFiles();
        }

        protected static string Res(string name)
        {
            return ("./Res/" + name).GetResourceFilePath();
        }

        /// <summary>
        /// Writes a file into Res as the program would find it; Dispose does not wait for a backup
        /// of a file that still holds what the test wrote.
        /// </summary>
        protected void WriteRes(string name, string text)
        {
            File.WriteAllText(Res(name), text);
            _writtenByTest[Res(name)] = text;
        }

        /// <summary>
        /// Waits until the backup holds what the file holds; false after ten seconds.
        /// </summary>
        protected static bool WaitForBackup(string file)
        {
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    if (File.Exists(file.GetBackupFile()) && File.ReadAllText(file.GetBackupFile()) == File.ReadAllText(file))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    // The copy is still being written.
                }

                Thread.Sleep(100);
            }

            return false;
        }

        private static void DeleteWrittenFiles()
        {
            foreach (var name in WrittenFiles)
            {
                File.Delete(Res(name));
                File.Delete(Res(name).GetBackupFile());
            }
        }

        public void Dispose()
        {
            foreach (var name in WrittenFiles)
            {
                if (File.Exists(Res(name)) && !(_writtenByTest.TryGetValue(Res(name), out var text) && File.ReadAllText(Res(name)) == text))
                {
                    WaitForBackup(Res(name));
                }
            }

            DeleteWrittenFiles();
        }
    }
}
