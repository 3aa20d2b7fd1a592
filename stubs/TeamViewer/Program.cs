// Stand-in for the remote-support tool, which is outside the program and not available here.
// Started as TeamViewerQS it starts the session program TeamViewer beside it and ends, as the
// kiosk expects; the session program says that a session is open and ends when Enter is pressed.
using System;
using System.Diagnostics;
using System.IO;

namespace Stubs.TeamViewer
{
    public static class Program
    {
        public static void Main()
        {
            string processPath = Environment.ProcessPath ?? string.Empty;
            if (Path.GetFileNameWithoutExtension(processPath).Equals("TeamViewerQS", StringComparison.OrdinalIgnoreCase))
            {
                string session = Path.Combine(AppContext.BaseDirectory, "TeamViewer" + Path.GetExtension(processPath));
                Process.Start(new ProcessStartInfo(session) { UseShellExecute = false });
                return;
            }

            Console.WriteLine("A remote-support session is open. Press Enter to close it.");
            Console.ReadLine();
        }
    }
}
