/*
 * Stand-in for the storefront's store server and its billing service: a small HttpListener server
 * on localhost (port from the first argument, default 5080, as in src/App.config). It serves the
 * catalog and goods of store.json, blank PNGs for every image under img/, creates an order per pay
 * call and answers every status query with the order's status, which it never sets to paid (3):
 * only test code marks an order paid, through Orders. The download URL serves a zip of a stub game
 * folder holding each catalog launcher, compiled at start from game/launcher.cs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public class StoreServer
    {
        /// <summary>
        /// Order status by hash key; new orders are 0 (unpaid).
        /// </summary>
        public readonly Dictionary<string, int> Orders = new Dictionary<string, int>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private readonly JObject store;
        private readonly byte[] gameZip;

        public StoreServer(int port)
        {
            baseUrl = $"http://localhost:{port}/";
            listener.Prefixes.Add(baseUrl);
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            store = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(Path.Combine(folder, "store.json")),
                new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal });
            gameZip = BuildGameZip(Path.Combine(folder, "game", "launcher.cs"));
        }

        public static void Main(string[] args)
        {
            var server = new StoreServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
            server.Start();
            Console.WriteLine("store server listening on " + server.baseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        new Thread(() => Answer(context)) { IsBackground = true }.Start();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private byte[] BuildGameZip(string launcherSource)
        {
            var folder = Path.Combine(Path.GetTempPath(), "stub-game-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var launcher = Path.Combine(folder, "launcher.exe");
            var result = new CSharpCodeProvider().CompileAssemblyFromFile(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = launcher }, launcherSource);
            if (result.Errors.HasErrors)
            {
                throw new InvalidOperationException(result.Errors[0].ToString());
            }
            foreach (var game in store["Games"])
            {
                File.Copy(launcher, Path.Combine(folder, (string)game["Launcher"]));
            }
            File.Delete(launcher);
            using (var zip = new MemoryStream())
            {
                new FastZip().CreateZip(zip, folder, true, null, null);
                Directory.Delete(folder, true);
                return zip.ToArray();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var path = context.Request.Url.AbsolutePath;
            var response = context.Response;
            byte[] body;
            if (path == "/api/games")
            {
                var games = (JArray)store["Games"].DeepClone();
                foreach (var game in games)
                {
                    game["ImageUrl"] = baseUrl + game["ImageUrl"];
                }
                body = Json(true, games);
            }
            else if (path == "/api/games/url")
            {
                var known = store["Games"].Any(game => (string)game["Key"] == query["key"]);
                body = Json(known, known ? new { Url = $"{baseUrl}download/{query["key"]}.zip" } : null);
            }
            else if (path == "/api/installer")
            {
                var goods = store["Goods"][query["currency"] ?? ""];
                body = Json(goods != null, goods);
            }
            else if (path == "/api/pay/v2" && context.Request.HttpMethod == "POST")
            {
                string json;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
                var order = JObject.Parse(json);
                var goods = store["Goods"][(string)order["Currency"] ?? ""];
                var item = goods?.FirstOrDefault(g => (int)g["GoodsId"] == (int)order["GoodsId"]);
                var priced = item != null && ((decimal)order["Price"] == (decimal)item["Price"] || (decimal)order["Price"] == (decimal)item["SalePrice"]);
                var hashKey = Guid.NewGuid().ToString("N");
                if (priced)
                {
                    lock (Orders)
                    {
                        Orders[hashKey] = 0;
                    }
                }
                body = Json(priced, priced ? new { QrUrl = $"{baseUrl}pay/{hashKey}", HashKey = hashKey } : null);
            }
            else if (path == "/api/pay/info/v2")
            {
                int status;
                bool known;
                lock (Orders)
                {
                    known = Orders.TryGetValue(query["hashKey"] ?? "", out status);
                }
                body = Json(known, known ? new { Status = status } : null);
            }
            else if (path.StartsWith("/img/"))
            {
                response.ContentType = "image/png";
                body = BlankPng();
            }
            else if (path.StartsWith("/download/"))
            {
                response.ContentType = "application/zip";
                body = gameZip;
            }
            else
            {
                response.StatusCode = 404;
                body = new byte[0];
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private byte[] Json(bool success, object data)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Success = success, Data = data }));
        }

        private static byte[] BlankPng()
        {
            using (var bitmap = new Bitmap(64, 64))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var png = new MemoryStream())
            {
                graphics.Clear(Color.DimGray);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
