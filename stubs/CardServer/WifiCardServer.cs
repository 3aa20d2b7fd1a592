// Stand-in for a Wi-Fi SD card (FlashAir or ezShare), which is not available here: an HTTP
// server on 127.0.0.1 that serves a folder holding the card's files through the requests the
// kiosk makes of either card.
//   FlashAir: /command.cgi?op=100&DIR=<dir> (lines "dir,name,size,attr,date,time" with FAT date
//             and time), op=140 (free/total sectors,sector size), /upload.cgi?DEL=<path>, and
//             any file by its path.
//   ezShare:  /download?file=<path with \>, /download?fname=<name>&fdir=<DCIM subfolder>&folderFlag=0,
//             /dir?dir=A:\<path> (a listing page: one line per entry, "yyyy-MM-dd HH:mm:ss size"
//             then a link to the folder's listing or to the file).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CardServer
{
    public class WifiCardServer
    {
        private readonly DirectoryInfo _root;
        private HttpListener _listener;

        public WifiCardServer(string cardFolder)
        {
            _root = new DirectoryInfo(Path.TrimEndingDirectorySeparator(Path.GetFullPath(cardFolder)));
        }

        /// <summary>
        /// The card's web root, e.g. http://127.0.0.1:5123, without a trailing slash.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = $"http://127.0.0.1:{port}";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }

                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var query = request.QueryString;
            switch (request.Url.AbsolutePath)
            {
                // Only op codes 100 and 140 are answered. Any other op, such as op=108, which a
                // FlashAir answers with its firmware version, falls to the default case and gets
                // 404 because no file named command.cgi exists.
                case "/command.cgi" when query["op"] == "100":
                    WriteText(response, FlashAirList(query["DIR"]));
                    break;
                case "/command.cgi" when query["op"] == "140":
                    // The free and total sector counts come from the host drive that holds the
                    // card folder, so they describe that whole drive rather than the folder,
                    // unlike a real card, which reports its own capacity.
                    var drive = new DriveInfo(_root.FullName);
                    WriteText(response, $"{drive.AvailableFreeSpace / 512}/{drive.TotalSize / 512},512");
                    break;
                case "/upload.cgi" when query["DEL"] != null:
                    var delete = Find(query["DEL"]);
                    delete?.Delete();
                    WriteText(response, delete == null ? "ERROR" : "SUCCESS");
                    break;
                case "/download" when query["file"] != null:
                    WriteFile(response, Find(query["file"].Replace('\\', '/')));
                    break;
                case "/download" when query["fname"] != null:
                    WriteFile(response, Find("DCIM/" + query["fdir"] + "/" + query["fname"]));
                    break;
                case "/dir" when query["dir"] != null:
                    WriteText(response, EzShareList(query["dir"]), "text/html");
                    break;
                default:
                    WriteFile(response, Find(Uri.UnescapeDataString(request.Url.AbsolutePath)));
                    break;
            }
        }

        /// <summary>
        /// A card path such as "/MISC/AUTPRINT.MRK" as a file inside the card folder; null when
        /// there is no such file or the path leaves the folder.
        /// </summary>
        private FileInfo Find(string cardPath)
        {
            var file = new FileInfo(Path.Combine(_root.FullName, cardPath.TrimStart('/')));
            return file.Exists && file.FullName.StartsWith(_root.FullName + Path.DirectorySeparatorChar) ? file : null;
        }

        private string FlashAirList(string dir)
        {
            dir = (dir ?? "").Trim('/');
            var folder = new DirectoryInfo(Path.Combine(_root.FullName, dir));
            var text = new StringBuilder("WLANSD_FILELIST\r\n");
            if (folder.Exists)
            {
                foreach (var entry in folder.GetFileSystemInfos())
                {
                    var time = entry.LastWriteTime;
                    var fatDate = ((time.Year - 1980) << 9) | (time.Month << 5) | time.Day;
                    var fatTime = (time.Hour << 11) | (time.Minute << 5) | (time.Second / 2);
                    var size = entry is FileInfo file ? file.Length : 0;
                    var attribute = entry is DirectoryInfo ? 16 : 32;
                    text.Append($"/{dir},{entry.Name},{size},{attribute},{fatDate},{fatTime}\r\n");
                }
            }

            return text.ToString();
        }

        private string EzShareList(string dir)
        {
            // "A:\DCIM\100CANON" is the folder DCIM/100CANON of the card.
            var path = dir.Substring(dir.IndexOf(':') + 1).Trim('\\');
            var folder = new DirectoryInfo(Path.Combine(_root.FullName, path.Replace('\\', '/')));
            var html = new StringBuilder("<html><body><h1>Directory Index of " + WebUtility.HtmlEncode(dir) + "</h1><pre>\r\n");
            if (folder.Exists)
            {
                foreach (var entry in folder.GetFileSystemInfos())
                {
                    var date = entry.LastWriteTime.ToString("yyyy-MM-dd   HH:mm:ss", CultureInfo.InvariantCulture);
                    var cardPath = path + "\\" + entry.Name;
                    var link = entry is FileInfo file
                        ? $"{file.Length / 1024}KB  <a href=\"download?file={Uri.EscapeDataString(cardPath)}\">"
                        : $"&lt;DIR&gt;  <a href=\"dir?dir=A:{Uri.EscapeDataString("\\" + cardPath)}\">";
                    html.Append($"   {date}   {link} {WebUtility.HtmlEncode(entry.Name)}</a>\r\n");
                }
            }

            return html.Append("</pre></body></html>\r\n").ToString();
        }

        private static void WriteText(HttpListenerResponse response, string text, string contentType = "text/plain")
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteFile(HttpListenerResponse response, FileInfo file)
        {
            if (file == null)
            {
                response.StatusCode = 404;
                return;
            }

            var bytes = File.ReadAllBytes(file.FullName);
            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
