// Stand-in for the cloud print service, serving HTTP on 127.0.0.1 only.
//
//   CloudService.exe --port N --store DIR [--splash DIR] [--user EMAIL:PASSWORD]... [--app TITLE]...
//
// Routes (the client side is EvraVel's HPOnDemandClient, HPWebClient and DynamicSplashFiles):
//   POST /api/signin          JSON {"email","password"}: 200 {"token":"..."} for a known user, else 401.
//   GET  /api/apps            "Authorization: Bearer TOKEN": 200 {"data":[app...]} with one print
//                             app per --app (apiUrl points back here), else 401.
//   POST /v2/documents/print  "Authorization: Bearer TOKEN", multipart/form-data (chunked or not):
//                             the "file" part is stored in the store folder under its file name,
//                             the "profile" part (print intent) beside it as NAME.profile;
//                             200, or 401 without a valid token, 400 without a file part.
//   GET  /splash/PATH         the file PATH of the splash folder (/splash/ serves index.html).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CloudService
{
    public class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _users;
        private readonly List<string> _apps;
        private readonly string _storeFolder;
        private readonly string _splashFolder;
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();

        public CloudServer(int port, Dictionary<string, string> users, List<string> apps, string storeFolder, string splashFolder)
        {
            Url = "http://127.0.0.1:" + port;
            _users = users;
            _apps = apps;
            _storeFolder = storeFolder;
            _splashFolder = splashFolder;
            _listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; private set; }

        public void Start()
        {
            Directory.CreateDirectory(_storeFolder);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static int Main(string[] args)
        {
            int port = 0;
            string store = null, splash = null;
            var users = new Dictionary<string, string>();
            var apps = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--store": store = args[i + 1]; break;
                    case "--splash": splash = args[i + 1]; break;
                    case "--app": apps.Add(args[i + 1]); break;
                    case "--user":
                        int colon = args[i + 1].IndexOf(':');
                        users[args[i + 1].Substring(0, colon)] = args[i + 1].Substring(colon + 1);
                        break;
                }
            }
            if (port <= 0 || store == null)
            {
                Console.Error.WriteLine("usage: CloudService.exe --port N --store DIR [--splash DIR] [--user EMAIL:PASSWORD]... [--app TITLE]...");
                return 2;
            }
            var server = new CloudServer(port, users, apps, store, splash);
            server.Start();
            Console.WriteLine("listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private void Serve()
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
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            try
            {
                if (request.HttpMethod == "POST" && path == "/api/signin")
                {
                    SignIn(context);
                }
                else if (request.HttpMethod == "GET" && path == "/api/apps")
                {
                    if (Authorized(request))
                    {
                        var data = _apps.Select(title => new Dictionary<string, object>
                        {
                            { "appTypes", new[] { "print" } }, { "title", title }, { "apiUrl", Url },
                            { "fqName", "print." + title }, { "configurationUrl", Url + "/config" }, { "eulaAccepted", true }
                        }).ToList();
                        Reply(context, 200, _json.Serialize(new Dictionary<string, object> { { "data", data } }));
                    }
                    else
                    {
                        Reply(context, 401, "");
                    }
                }
                else if (request.HttpMethod == "POST" && path == "/v2/documents/print")
                {
                    Upload(context);
                }
                else if (request.HttpMethod == "GET" && path.StartsWith("/splash/") && _splashFolder != null)
                {
                    string name = path.Substring("/splash/".Length);
                    string file = Path.GetFullPath(Path.Combine(_splashFolder, name.Length == 0 ? "index.html" : Uri.UnescapeDataString(name)));
                    if (file.StartsWith(Path.GetFullPath(_splashFolder)) && File.Exists(file))
                    {
                        Reply(context, 200, File.ReadAllBytes(file), name.EndsWith(".png") ? "image/png" : "text/html");
                    }
                    else
                    {
                        Reply(context, 404, "");
                    }
                }
                else
                {
                    Reply(context, 404, "");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(path + ": " + ex.Message);
                try { Reply(context, 500, ""); } catch (Exception) { }
            }
        }

        private void SignIn(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var signIn = _json.Deserialize<Dictionary<string, string>>(body);
            string email, password, expected;
            if (signIn.TryGetValue("email", out email) && signIn.TryGetValue("password", out password) &&
                email != null && _users.TryGetValue(email, out expected) && expected == password)
            {
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = email;
                Reply(context, 200, _json.Serialize(new Dictionary<string, string> { { "token", token } }));
            }
            else
            {
                Reply(context, 401, "");
            }
        }

        private void Upload(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                try
                {
                    request.InputStream.CopyTo(buffer);
                }
                catch (Exception)
                {
                    // A truncated body keeps what arrived.
                }
                body = buffer.ToArray();
            }
            if (!Authorized(request))
            {
                Reply(context, 401, "");
                return;
            }
            string contentType = request.ContentType ?? "";
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + (at < 0 ? "" : contentType.Substring(at + 9).Split(';')[0].Trim('"', ' ')));
            var starts = new List<int>();
            for (int i = IndexOf(body, delimiter, 0); i >= 0; i = IndexOf(body, delimiter, i + delimiter.Length))
            {
                starts.Add(i);
            }
            string fileName = null, profile = null;
            byte[] content = null;
            for (int p = 0; at >= 0 && p < starts.Count; p++)
            {
                int begin = starts[p] + delimiter.Length + 2;
                int end = p + 1 < starts.Count ? starts[p + 1] : body.Length;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), begin);
                if (begin > body.Length || headerEnd < 0 || headerEnd > end)
                {
                    continue;
                }
                string headers = Encoding.UTF8.GetString(body, begin, headerEnd - begin);
                int contentStart = headerEnd + 4;
                if (p + 1 < starts.Count && end - contentStart >= 2 && body[end - 2] == '\r' && body[end - 1] == '\n')
                {
                    end -= 2;
                }
                int nameAt = headers.IndexOf("filename=\"");
                if (headers.Contains("name=\"file\"") && nameAt >= 0)
                {
                    fileName = headers.Substring(nameAt + 10, headers.IndexOf('"', nameAt + 10) - nameAt - 10);
                    content = new byte[Math.Max(0, end - contentStart)];
                    Array.Copy(body, contentStart, content, 0, content.Length);
                }
                else if (headers.Contains("name=\"profile\""))
                {
                    profile = Encoding.UTF8.GetString(body, contentStart, Math.Max(0, end - contentStart));
                }
            }
            if (fileName != null)
            {
                // The job's print intent (the profile part), when sent, is kept beside the file.
                string file = Path.Combine(_storeFolder, Path.GetFileName(fileName));
                File.WriteAllBytes(file, content);
                if (profile != null)
                {
                    File.WriteAllText(file + ".profile", profile);
                }
                Console.WriteLine("stored " + fileName + " (" + content.Length + " bytes)");
                Reply(context, 200, "{}");
                return;
            }
            Reply(context, 400, "");
        }

        private bool Authorized(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            return authorization.StartsWith("Bearer ") && _tokens.ContainsKey(authorization.Substring(7));
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            Reply(context, status, Encoding.ASCII.GetBytes(body), "application/json");
        }

        private static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
