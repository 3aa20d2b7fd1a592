// Stand-in for the kiosk's update server, which is outside the program and not available here:
// on loopback it answers the update check with the newest installer of a folder and serves that file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace Stubs.UpdateServer
{
    /// <summary>
    /// GET on the check path, with the X-API-Token header equal to the key, answers
    /// {"version", "download_url"} for the newest *.msi of the folder; GET /files/{name} serves a file.
    /// The version is the first "_"-separated part of the file name that reads as a version,
    /// e.g. IDWWindows_2.1.0.5.msi; the highest version is the newest.
    /// </summary>
    public class UpdateServer
    {
        private const string FilesPath = "/files/";

        private readonly string _folder;
        private readonly string _apiKey;
        private readonly string _path;
        private HttpListener _listener;

        public UpdateServer(string folder, string apiKey, string path = "/api/update")
        {
            _folder = folder;
            _apiKey = apiKey;
            _path = path;
        }

        /// <summary>
        /// The port listened on, once started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Listens on http://127.0.0.1:{port}/; port 0 takes a free port.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Port = port;
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener?.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stopped.
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"UpdateServer: {e.Message}");
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string file = path.StartsWith(FilesPath) ? Path.Combine(_folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(FilesPath.Length)))) : null;
            if (request.HttpMethod != "GET")
            {
                response.StatusCode = 405;
            }
            else if (path == _path)
            {
                if (request.Headers["X-API-Token"] != _apiKey)
                {
                    response.StatusCode = 401;
                    return;
                }
                var newest = Newest();
                if (newest == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                string downloadUrl = $"http://{request.Url.Authority}{FilesPath}{Uri.EscapeDataString(newest.Item1)}";
                byte[] json = JsonSerializer.SerializeToUtf8Bytes(new { version = newest.Item2.ToString(), download_url = downloadUrl });
                response.ContentType = "application/json";
                response.ContentLength64 = json.Length;
                response.OutputStream.Write(json, 0, json.Length);
            }
            else if (file != null && File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = stream.Length;
                    stream.CopyTo(response.OutputStream);
                }
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private Tuple<string, Version> Newest()
        {
            return Directory.GetFiles(_folder, "*.msi")
                .Select(Path.GetFileName)
                .Select(name => Tuple.Create(name, Path.GetFileNameWithoutExtension(name).Split('_')
                    .Select(part => Version.TryParse(part, out var version) ? version : null)
                    .FirstOrDefault(version => version != null)))
                .Where(x => x.Item2 != null)
                .OrderByDescending(x => x.Item2)
                .FirstOrDefault();
        }
    }
}
