// Tests of the version tool (JALNENIX.Version): runs the built JALNENIX.Version.dll, which the project reference
// places in this test's output folder.
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace JALNENIX.Tests.Version
{
    public class VersionToolTests
    {
        [Fact]
        public void NoArgument_PrintsError()
        {
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "JALNENIX.Version.dll"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var process = Process.Start(startInfo);
            string output = process.StandardOutput.ReadToEnd();

            Assert.True(process.WaitForExit(10000));
            Assert.Equal("Error", output.Trim());
        }
    }
}
