// Stand-in for the update web service that UpdateService calls: a server that can't be had.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UpdateServer
{
    /// <summary>
    /// Answers UpdateService's two GET calls on 127.0.0.1 from a folder of update files named
    /// PortToPort_a_b_c_d.exe (application) and primer_a_b_c.bin (data). The newest application
    /// above the caller's comes first, then the newest data above the caller's.
    /// </summary>
    public class UpdateFileServer
    {
        private HttpListener _listener;
        private string _folder;

        public void Start(string folder, int port)
        {
            _folder = folder;
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop() => _listener.Close();

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; } // listener stopped
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var query = context.Request.QueryString;
                string latest = FindLatest(new Version(query["currentApplicationVersion"]), new Version(query["currentDataVersion"]));
                switch (context.Request.Url.Segments.Last())
                {
                    case "PortToPortDesktopLatestApplicationOrDataVersion":
                        // No newer file: the caller's own application version, which it reads as "not available".
                        string version = latest == null ? query["currentApplicationVersion"] : FileVersion(latest).ToString();
                        Write(response, 200, "application/json", Encoding.UTF8.GetBytes("\"" + version + "\""));
                        break;
                    case "DownloadPortToPortDesktopLatestApplicationOrDataVersion":
                        if (latest == null)
                            Write(response, 404, "text/plain", Array.Empty<byte>());
                        else
                            SendFile(context, latest);
                        break;
                    default:
                        Write(response, 404, "text/plain", Array.Empty<byte>());
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Write(response, 400, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        /// <summary>The path of the newest application file above the caller's, else of the newest data file above the caller's, else null.</summary>
        private string FindLatest(Version currentApplication, Version currentData)
        {
            var files = Directory.GetFiles(_folder).Where(f => FileVersion(f) != null).ToList();
            return Newest(files.Where(f => f.EndsWith(".exe")), currentApplication) ?? Newest(files.Where(f => f.EndsWith(".bin")), currentData);
        }

        private static string Newest(System.Collections.Generic.IEnumerable<string> files, Version current) =>
            files.Where(f => FileVersion(f) > current).OrderByDescending(FileVersion).FirstOrDefault();

        private static Version FileVersion(string path)
        {
            var match = Regex.Match(Path.GetFileName(path), @"^(?:PortToPort_(\d+)_(\d+)_(\d+)_(\d+)\.exe|primer_(\d+)_(\d+)_(\d+)\.bin)$");
            if (!match.Success)
                return null;
            var parts = match.Groups.Cast<Group>().Skip(1).Where(g => g.Success).Select(g => g.Value);
            return new Version(string.Join(".", parts));
        }

        private static void SendFile(HttpListenerContext context, string path)
        {
            var response = context.Response;
            byte[] bytes = File.ReadAllBytes(path);
            long from = 0;
            var range = Regex.Match(context.Request.Headers["Range"] ?? string.Empty, @"^bytes=(\d+)-$");
            response.AddHeader("Content-Disposition", $"attachment; filename={Path.GetFileName(path)}");
            response.AddHeader("Accept-Ranges", "bytes");
            if (range.Success)
            {
                from = long.Parse(range.Groups[1].Value);
                if (from >= bytes.Length)
                {
                    response.AddHeader("Content-Range", $"bytes */{bytes.Length}");
                    Write(response, 416, "application/octet-stream", Array.Empty<byte>());
                    return;
                }
                response.AddHeader("Content-Range", $"bytes {from}-{bytes.Length - 1}/{bytes.Length}");
            }
            Write(response, range.Success ? 206 : 200, "application/octet-stream", bytes.AsSpan((int)from).ToArray());
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
