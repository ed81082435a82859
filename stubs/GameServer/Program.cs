// Stand-in for the game's server: the listener on 127.0.0.1, the dispatch of paths to handlers,
// the error replies and the master data list and files from resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;
using Belririx.Api.Net;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string resources = null;
            for (int i = 0; i + 1 < args.Length; i++) {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--resources") resources = args[i + 1];
                if (args[i] == "--jewels") Store.StartJewels = int.Parse(args[i + 1]);
                if (args[i] == "--money") Store.StartMoney = int.Parse(args[i + 1]);
                if (args[i] == "--clanjewel") Store.StartClanjewel = int.Parse(args[i + 1]);
            }
            using (var server = Start(port, resources)) {
                Console.Error.WriteLine("game server on " + server.Url + " (resources: " + server.Master.Dir + ")");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        /// <summary>Starts a server on 127.0.0.1:port in this process (port 0: a free one, see Server.Url); Dispose stops it.</summary>
        public static Server Start(int port, string resourcesDir = null)
        {
            if (port == 0) {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new Server(port, resourcesDir ?? FindResources());
            server.Run();
            return server;
        }

        /// <summary>The nearest resources/ folder above the working folder or the program.</summary>
        static string FindResources()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent) {
                    var r = Path.Combine(d.FullName, "resources");
                    if (Directory.Exists(Path.Combine(r, "Belririx"))) return r;
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "resources");
        }
    }

    /// <summary>An error reply: HTTP status plus the client's BaseResponseJson fields.</summary>
    public class ApiError : Exception
    {
        public readonly int Status;
        public readonly string Code;
        public ApiError(int status, string code, string message) : base(message) { Status = status; Code = code; }
    }

    /// <summary>One request: its body, headers and the player it acts for.</summary>
    public class Call
    {
        public string Path, Body, Url;
        public HttpListenerRequest Http;
        public Store Store;
        public Master Master;

        public T Req<T>() { return string.IsNullOrWhiteSpace(Body) ? Activator.CreateInstance<T>() : JsonMapper.ToObject<T>(Body); }

        /// <summary>The caller's account: by access token, else by an X-Device-Id header, else the last one used.</summary>
        public Account Account {
            get {
                string auth = Http.Headers["Authorization"];
                if (auth != null && auth.StartsWith("Bearer ")) {
                    var a = Store.ByToken(auth.Substring(7).Trim());
                    if (a == null) throw new ApiError(401, "UNAUTHORIZED", "unknown access token");
                    return Store.Last = Store.Claim(a);
                }
                string dev = Http.Headers["X-Device-Id"];
                if (!string.IsNullOrEmpty(dev)) return Store.Last = Store.Claim(Store.ByDevice(dev));
                // No credentials (the client's API calls are sent without): the last account used,
                // or, when that one has no player, the last one that has.
                var last = Store.Last;
                if (last == null || last.Player != null) return last;
                return Store.Accounts.LastOrDefault(a => a.Player != null) ?? last;
            }
        }

        /// <summary>The caller's signed-up player; 401 when there is none.</summary>
        public PlayerState Player {
            get {
                var a = Account;
                if (a == null || a.Player == null) throw new ApiError(401, "NO_PLAYER", "no player signed up");
                return a.Player;
            }
        }
    }

    public sealed class Server : IDisposable
    {
        public readonly string Url;
        public readonly Store Store = new Store();
        public readonly Master Master;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<Call, object>> map = new Dictionary<string, Func<Call, object>>();
        Thread thread;

        public Server(int port, string resourcesDir)
        {
            Url = "http://127.0.0.1:" + port;
            Master = new Master(resourcesDir);
            listener.Prefixes.Add(Url + "/");
            AccountHandlers.Register(map);
            GameHandlers.Register(map);
        }

        public void Run()
        {
            listener.Start();
            thread = new Thread(() => {
                while (listener.IsListening) {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { break; }
                    try { Handle(ctx); } catch (Exception e) { Console.Error.WriteLine("game server: " + e.Message); }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            thread?.Join(2000);
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = System.Text.RegularExpressions.Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/");
            if (ctx.Request.IsWebSocketRequest && path.TrimEnd('/') == ScenarioScripts.Path) { ScenarioScripts.Accept(ctx, Master); return; }
            string body;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            int status = 200;
            byte[] bytes;
            string type = "application/json";
            try {
                if (path.StartsWith("/resources/")) {
                    bytes = Master.Serve(path.Substring("/resources/".Length), Url + "/resources/");
                    if (!path.EndsWith(".json")) type = "application/octet-stream";
                }
                else {
                    Func<Call, object> h;
                    if (!map.TryGetValue(path.TrimEnd('/'), out h)) throw new ApiError(404, "NOT_FOUND", "unknown path " + path);
                    var call = new Call { Url = Url, Path = path, Body = body, Http = ctx.Request, Store = Store, Master = Master };
                    object reply;
                    lock (Store) reply = h(call);
                    bytes = Encoding.UTF8.GetBytes(reply as string ?? JsonMapper.ToJson(reply));
                }
            }
            catch (Exception e) {
                var err = e as ApiError ?? new ApiError(e is JsonException ? 400 : 500, e is JsonException ? "BAD_REQUEST" : "SERVER_ERROR", e.Message);
                status = err.Status;
                bytes = Encoding.UTF8.GetBytes(JsonMapper.ToJson(new BaseResponseJson { is_error = true, error_code = err.Code, message = err.Message }));
            }
            Console.Error.WriteLine("game server: " + ctx.Request.HttpMethod + " " + path + " -> " + status);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
