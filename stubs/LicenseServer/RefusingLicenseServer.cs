// Stand-in for the vendor's licence server (identity, sessions, entitlements). It listens on localhost only, answers the
// calls RalveZo.Licensing.DotNet.Services.LicensingService and RefreshService make, and refuses every one of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenseServer
{
    /// <summary>
    /// Serves HTTP on a loopback port found by briefly binding port 0, on a background thread that
    /// records each request as "METHOD /path" under a lock and answers it with a JSON error whose
    /// status and text depend only on the path; Dispose stops the listener, ending that loop.
    /// </summary>
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const string NoSeats = "No floating seats currently available.";
        public const string NotAllowed = "User not allowed to start more sessions. Please close one or more existing sessions and try again.";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly List<string> _requests = new List<string>();

        public RefusingLicenseServer()
        {
            var port = FreePort();
            BaseUrl = $"http://localhost:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "Refusing licence server" };
            _thread.Start();
        }

        public string BaseUrl { get; }

        /// <summary>The requests received so far, as "METHOD /path".</summary>
        public IReadOnlyList<string> Requests { get { lock (_requests) return _requests.ToArray(); } }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                lock (_requests) _requests.Add(context.Request.HttpMethod + " " + path);
                var (status, error) = Refusal(path);
                var body = Encoding.UTF8.GetBytes("{\"error\":\"" + error + "\"}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static (int status, string error) Refusal(string path)
        {
            if (path.StartsWith("/oauth2/token")) return (400, "invalid_grant");
            if (path.StartsWith("/oauth2/userinfo")) return (401, "invalid_token");
            if (path == "/api/v2/sessions") return (403, NoSeats);
            if (path.StartsWith("/api/v2/sessions/")) return (403, NotAllowed);
            if (path.StartsWith("/api/v2/auth/refresh")) return (401, NotAllowed);
            return (404, "not_found");
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
