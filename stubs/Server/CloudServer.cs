// Stand-in for the game's servers: the cloud save service (settings.CloudSyncUrl) and the time
// service (settings.TimeServiceUrl). A plain HTTP server on 127.0.0.1 that keeps the saves in memory
// and answers what the game's CloudSaveManager and CloudInit send:
//   GET  <Url>time?t=<ticks>                          -> 200, the server's UTC ticks as plain text
//   GET  <Url>?player=<id>                            -> 200 with the stored save text, or 404
//   POST <Url>?player=<id>&lastSaved=<ticks>&force=<true|false>, body = save text
//        -> 200 "200 OK" stored; 409 "409 Conflict: ..." when not forced and the stored save has a
//           later lastSaved than the upload (nothing is stored then)
// A run sets CloudSyncUrl = Url and TimeServiceUrl = Url + "time" in the Settings JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class CloudServer
    {
        class StoredSave
        {
            public long LastSaved;
            public string Text;
        }

        readonly int port;
        readonly Dictionary<string, StoredSave> saves = new Dictionary<string, StoredSave>();
        HttpListener listener;
        Thread thread;

        /// <summary>
        /// port 0 picks a free port.
        /// </summary>
        public CloudServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// The base address once started, e.g. "http://127.0.0.1:5000/".
        /// </summary>
        public string Url { get; private set; }

        public void Start()
        {
            int p = port == 0 ? freePort() : port;
            Url = "http://127.0.0.1:" + p + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(serve) { IsBackground = true, Name = "CloudServer" };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        static int freePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }

        void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed by Stop.
                    return;
                }
                int status;
                string body;
                try
                {
                    answer(context.Request, out status, out body);
                }
                catch (Exception e)
                {
                    status = 400;
                    body = "400 " + e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try
                {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away, or Stop closed the listener.
                }
            }
        }

        void answer(HttpListenerRequest request, out int status, out string body)
        {
            if (request.Url.AbsolutePath.EndsWith("/time"))
            {
                status = 200;
                body = DateTime.UtcNow.Ticks.ToString();
                return;
            }

            string player = request.QueryString["player"];
            if (string.IsNullOrEmpty(player))
            {
                throw new ArgumentException("no player");
            }

            lock (saves)
            {
                StoredSave stored;
                saves.TryGetValue(player, out stored);

                if (request.HttpMethod == "GET")
                {
                    status = stored == null ? 404 : 200;
                    body = stored == null ? "404 Not Found: no save for " + player : stored.Text;
                    return;
                }

                long lastSaved = long.Parse(request.QueryString["lastSaved"]);
                bool force = request.QueryString["force"] == "true";
                if (!force && stored != null && stored.LastSaved > lastSaved)
                {
                    status = 409;
                    body = "409 Conflict: the cloud save is newer than the upload";
                    return;
                }
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                saves[player] = new StoredSave { LastSaved = lastSaved, Text = text };
                status = 200;
                body = "200 OK";
            }
        }
    }
}
