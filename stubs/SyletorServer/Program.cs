// Stand-in for the document-signing web service that 016_TalveTec pulls from (the real server can't be had).
// Usage: SyletorServer.exe <port> <data folder>
// Data folder: users.txt ("username password organization_code" per line); signed/ holds the signed documents;
// beside a document, "<name>.err" marks it an exception (its text is the message) and "<name>.meta" holds
// "key=value" metadata lines; pulled.txt lists the ids already pulled. Ids are 1-based in name order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyletorServer
{
    class Program
    {
        static readonly HashSet<string> Tokens = new HashSet<string>();
        static string DataDir;

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: SyletorServer.exe <port> <data folder>");
                Environment.Exit(1);
            }
            DataDir = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"SyletorServer listening on http://127.0.0.1:{args[0]}/ with {DataDir}");
            while (true)
            {
                var ctx = listener.GetContext();
                try { Handle(ctx); }
                catch (Exception e) { Reply(ctx, 500, Encoding.UTF8.GetBytes(e.Message), "text/plain"); }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/api/user/login")
            {
                var body = JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                var ok = File.ReadAllLines(Path.Combine(DataDir, "users.txt"))
                    .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Any(u => u.Length == 3 && u[0] == (string)body["username"] && u[1] == (string)body["password"] && u[2] == (string)body["organization_code"]);
                if (!ok)
                {
                    Reply(ctx, 401, Encoding.UTF8.GetBytes("{\"error\":\"wrong username or password\"}"), "application/json");
                    return;
                }
                var token = Guid.NewGuid().ToString("N");
                lock (Tokens) Tokens.Add(token);
                var url = $"http://{ctx.Request.Url.Authority}/api";
                Json(ctx, new { token, url, mode = "cli" });
                return;
            }
            var auth = ctx.Request.Headers["Authorization"] ?? "";
            bool known;
            lock (Tokens) known = auth.StartsWith("Bearer ") && Tokens.Contains(auth.Substring(7));
            if (!known)
            {
                Reply(ctx, 401, Encoding.UTF8.GetBytes("unauthorized"), "text/plain");
                return;
            }
            var docs = Documents();
            var pulledFile = Path.Combine(DataDir, "pulled.txt");
            var pulled = File.Exists(pulledFile) ? File.ReadAllLines(pulledFile).ToList() : new List<string>();
            int id;
            int.TryParse(ctx.Request.QueryString["document_id"], out id);
            switch (path)
            {
                case "/api/document/signed":
                    Json(ctx, docs.Where(d => !pulled.Contains(d.Key.ToString())).Select(d => Describe(d.Key, d.Value)).ToList());
                    break;
                case "/api/document/download":
                    if (!docs.ContainsKey(id)) { Reply(ctx, 404, new byte[0], "text/plain"); break; }
                    Reply(ctx, 200, File.ReadAllBytes(docs[id]), "application/octet-stream");
                    break;
                case "/api/document/pull":
                    if (!docs.ContainsKey(id)) { Reply(ctx, 404, new byte[0], "text/plain"); break; }
                    lock (Tokens) File.AppendAllLines(pulledFile, new[] { id.ToString() });
                    Json(ctx, new { document_id = id, pulled = true });
                    break;
                default:
                    Reply(ctx, 404, new byte[0], "text/plain");
                    break;
            }
        }

        static Dictionary<int, string> Documents()
        {
            var files = Directory.GetFiles(Path.Combine(DataDir, "signed"))
                .Where(f => !f.EndsWith(".err") && !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).ToList();
            return files.Select((f, i) => new { f, i }).ToDictionary(x => x.i + 1, x => x.f);
        }

        static object Describe(int id, string file)
        {
            var err = file + ".err";
            var meta = file + ".meta";
            return new
            {
                document_id = id,
                document_name = Path.GetFileName(file),
                is_exception = File.Exists(err),
                exception_message = File.Exists(err) ? File.ReadAllText(err) : null,
                metadatas = File.Exists(meta)
                    ? File.ReadAllLines(meta).Where(l => l.Contains("=")).Select(l => new { metadata_key = l.Substring(0, l.IndexOf('=')), metadata_value = l.Substring(l.IndexOf('=') + 1) }).ToArray()
                    : null
            };
        }

        static void Json(HttpListenerContext ctx, object value)
        {
            Reply(ctx, 200, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), "application/json");
        }

        static void Reply(HttpListenerContext ctx, int status, byte[] body, string type)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
