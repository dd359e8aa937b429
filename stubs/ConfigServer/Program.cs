// Stand-in for the configuration server that the client reads its configuration from; the real
// one does not run on this machine. It serves, from a data file it watches:
//   GET /status, GET /configuration/{login} (ETag and If-None-Match: 304 when unchanged, 204 for
//   a login without configuration), GET /update/info and the update file it names,
//   GET /signalr/hubs for the client's URL probe, and SignalR 2 for the hub ConfigurationHub
//   (negotiate, the serverSentEvents transport, start, send, abort): GetConfiguration answers the
//   configuration of the login in the query string, and UpdateConfiguration is pushed to every
//   connection when the data file changes.
// Usage: ConfigServer.exe [data file] [url prefix]
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConfigServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "configuration.json");
            var prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8731/";
            using (var server = new Server(dataFile, prefix))
            {
                server.Start();
                Console.WriteLine("Serving '{0}' at {1}; Ctrl+C stops.", dataFile, prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public sealed class Server : IDisposable
    {
        private readonly string _dataFile;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();
        private readonly Timer _watcher;
        private DateTime _dataTime;
        private JObject _data;
        private int _messageId;

        /// <summary>
        /// Raised once a changed data file is read and its configurations are pushed.
        /// </summary>
        public event Action DataChanged = () => { };

        public Server(string dataFile, string prefix)
        {
            _dataFile = Path.GetFullPath(dataFile);
            _listener.Prefixes.Add(prefix);
            Load();
            _watcher = new Timer(s => Watch(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            _watcher.Change(200, 200);
            Task.Run(() => Listen());
        }

        private void Load()
        {
            _dataTime = File.GetLastWriteTimeUtc(_dataFile);
            _data = JObject.Parse(File.ReadAllText(_dataFile));
        }

        private void Watch()
        {
            try
            {
                if (File.GetLastWriteTimeUtc(_dataFile) == _dataTime)
                    return;
                Load();
                Console.WriteLine("Data file changed, pushing configurations");
                foreach (var connection in _connections.Values)
                {
                    var configuration = GetConfiguration(connection.Login);
                    if (configuration == null)
                        continue;
                    try
                    {
                        connection.Send(Message(new JObject { { "H", "ConfigurationHub" }, { "M", "UpdateConfiguration" }, { "A", new JArray(configuration) } }));
                    }
                    catch (Exception ex)
                    {
                        // A client that went away without aborting: its connection is dropped.
                        Console.WriteLine("Dropping connection {0}: {1}", connection.Token, ex.Message);
                        Connection dropped;
                        _connections.TryRemove(connection.Token, out dropped);
                        connection.Close();
                    }
                }
                DataChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to read the data file: " + ex.Message);
            }
        }

        private JToken GetConfiguration(string login)
        {
            var configurations = (JObject)_data["Configurations"];
            return login == null ? null : configurations[login];
        }

        private string Message(JObject message)
        {
            return new JObject { { "C", "d-" + Interlocked.Increment(ref _messageId) }, { "M", new JArray(message) } }.ToString(Formatting.None);
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
            try
            {
                if (path == "/status")
                    Write(response, "text/plain", "OK");
                else if (path.StartsWith("/configuration/"))
                    WriteConfiguration(request, response, path.Substring("/configuration/".Length));
                else if (path == "/update/info")
                    Write(response, "application/json", _data["Update"].ToString());
                else if (path.StartsWith("/update/"))
                    WriteFile(response, Path.GetFileName(path));
                else if (path == "/signalr/hubs")
                    Write(response, "application/javascript", "// ConfigurationHub");
                else if (path == "/signalr/negotiate")
                    Negotiate(response, query);
                else if (path == "/signalr/connect" || path == "/signalr/reconnect")
                    Connect(response, query);
                else if (path == "/signalr/start")
                    Write(response, "application/json", "{\"Response\":\"started\"}");
                else if (path == "/signalr/send")
                    Send(request, response, query);
                else if (path == "/signalr/abort")
                    Abort(response, query);
                else
                    Status(response, HttpStatusCode.NotFound);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request failed: " + ex.Message);
                try { Status(response, HttpStatusCode.InternalServerError); } catch (Exception) { }
            }
        }

        private void WriteConfiguration(HttpListenerRequest request, HttpListenerResponse response, string login)
        {
            var configuration = GetConfiguration(login);
            if (configuration == null)
            {
                Status(response, HttpStatusCode.NoContent);
                return;
            }

            var text = configuration.ToString(Formatting.None);
            string etag;
            using (var md5 = MD5.Create())
                etag = "\"" + BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "") + "\"";
            response.AddHeader("ETag", etag);
            if (request.Headers["If-None-Match"] == etag)
            {
                Status(response, HttpStatusCode.NotModified);
                return;
            }

            Write(response, "application/json", text);
        }

        private void WriteFile(HttpListenerResponse response, string name)
        {
            var file = Path.Combine(Path.GetDirectoryName(_dataFile), name);
            if (!File.Exists(file))
            {
                Status(response, HttpStatusCode.NotFound);
                return;
            }

            var bytes = File.ReadAllBytes(file);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private void Negotiate(HttpListenerResponse response, NameValueCollection query)
        {
            var id = Guid.NewGuid().ToString();
            // TryWebSockets is always false here, so a client never attempts WebSockets. A real
            // SignalR 2 server reports true where WebSockets are available.
            var negotiation = new JObject
            {
                { "Url", "/signalr" },
                { "ConnectionToken", id },
                { "ConnectionId", id },
                { "KeepAliveTimeout", null },
                { "DisconnectTimeout", 30.0 },
                { "ConnectionTimeout", 110.0 },
                { "TryWebSockets", false },
                { "ProtocolVersion", query["clientProtocol"] ?? "1.5" },
                { "TransportConnectTimeout", 5.0 },
                { "LongPollDelay", 0.0 }
            };
            Write(response, "application/json", negotiation.ToString(Formatting.None));
        }

        /// <summary>
        /// The serverSentEvents transport: the response stays open and each message is one event.
        /// </summary>
        private void Connect(HttpListenerResponse response, NameValueCollection query)
        {
            // Only the serverSentEvents transport is served, and any other gets 400. A real
            // SignalR 2 server also accepts webSockets, longPolling and foreverFrame.
            if (query["transport"] != "serverSentEvents")
            {
                Status(response, HttpStatusCode.BadRequest);
                return;
            }

            var connection = new Connection(query["connectionToken"], query["login"], response);
            _connections[connection.Token] = connection;
            connection.Send("initialized");
            connection.Send("{\"C\":\"d-0\",\"S\":1,\"M\":[]}");
        }

        private void Send(HttpListenerRequest request, HttpListenerResponse response, NameValueCollection query)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var data = body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).First(p => p[0] == "data")[1];
            var invocation = JObject.Parse(WebUtility.UrlDecode(data));
            var result = new JObject { { "I", invocation["I"].ToString() } };
            if (string.Equals((string)invocation["H"], "ConfigurationHub", StringComparison.OrdinalIgnoreCase) &&
                (string)invocation["M"] == "GetConfiguration")
                result["R"] = GetConfiguration(query["login"]);
            else
                result["E"] = "Unknown method " + invocation["H"] + "." + invocation["M"];
            Write(response, "application/json", result.ToString(Formatting.None));
        }

        private void Abort(HttpListenerResponse response, NameValueCollection query)
        {
            Connection connection;
            if (query["connectionToken"] != null && _connections.TryRemove(query["connectionToken"], out connection))
                connection.Close();
            Status(response, HttpStatusCode.OK);
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void Status(HttpListenerResponse response, HttpStatusCode status)
        {
            response.StatusCode = (int)status;
            response.Close();
        }

        public void Dispose()
        {
            _watcher.Dispose();
            foreach (var connection in _connections.Values)
                connection.Close();
            _listener.Close();
        }

        private sealed class Connection
        {
            public readonly string Token;
            public readonly string Login;
            private readonly HttpListenerResponse _response;
            private readonly object _lock = new object();

            public Connection(string token, string login, HttpListenerResponse response)
            {
                Token = token;
                Login = login;
                _response = response;
                _response.ContentType = "text/event-stream";
                _response.SendChunked = true;
                _response.AddHeader("Cache-Control", "no-cache");
            }

            public void Send(string data)
            {
                var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
                lock (_lock)
                {
                    _response.OutputStream.Write(bytes, 0, bytes.Length);
                    _response.OutputStream.Flush();
                }
            }

            public void Close()
            {
                try { _response.Close(); } catch (Exception) { }
            }
        }
    }
}
