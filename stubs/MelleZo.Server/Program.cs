// Stand-in for the MelleZo REST persistence server: the HTTP side (routes, RestfulResult wrappers, start-up); also for
// NovaSDIService, the e-invoice service, which speaks the same protocol under NovaSDIService/rest/.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleZo.Server
{
    public static class Program
    {
        // Arguments: [dbPath] [--urls http://127.0.0.1:8046]
        public static void Main(string[] args)
        {
            string dbPath = "mellezo.db";
            string url = ServerHost.DefaultUrl;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    url = args[++i];
                else if (args[i].StartsWith("--urls="))
                    url = args[i].Substring("--urls=".Length);
                else if (!args[i].StartsWith("--"))
                    dbPath = args[i];
            }
            ServerHost.Build(dbPath, url).Run();
        }
    }

    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:8046";

        // Starts the server without blocking; the caller stops/disposes the returned app.
        public static WebApplication Start(string dbPath, string url = DefaultUrl)
        {
            WebApplication app = Build(dbPath, url);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        internal static WebApplication Build(string dbPath, string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0] });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();
            Map(app, new UnitStore(dbPath));
            // NovaSDIService, the e-invoice service (relay to SdI) NovaEFatture.Manager talks to: the same protocol on its
            // own path, its units in a file of their own beside the product's
            Map(app.MapGroup("NovaSDIService/rest"), new UnitStore(Path.ChangeExtension(dbPath, ".sdi.db")));
            return app;
        }

        private static void Map(IEndpointRouteBuilder app, UnitStore store)
        {
            app.MapPost("SPECIAL/{cmd}", (HttpContext ctx, string cmd) => Run(ctx, "ExecuteSpecial", body =>
            {
                Unit pu = UnitOf(body, "oggetto");
                switch (cmd.ToUpperInvariant())
                {
                    case "CHECKPU":
                        store.EnsureTable(pu);
                        return new Answer(null, "True");
                    case "LISTUID":
                        return new Answer(Gzip(Json(store.ListUid(pu, null))), null);
                    case "LISTUIDMIN":
                        return new Answer(Gzip(Json(store.ListUid(pu, ">="))), null);
                    case "LISTUIDLAST":
                        return new Answer(Gzip(Json(store.ListUid(pu, ">"))), null);
                    default:
                        throw new BadRequestException("Unknown special command " + cmd);
                }
            }));
            app.MapPost("SAVE", ctx => Run(ctx, "Save", body => new Answer(Json(store.Save(UnitOf(body, "pu"))), null)));
            app.MapGet("READ/NAME/{name}/GUID/{uid}", (HttpContext ctx, string name, string uid) =>
                Run(ctx, "Read", body => new Answer(Json(store.Read(name, ParseUid(uid))), null)));
            app.MapGet("READ/NAME/{name}", (HttpContext ctx, string name) =>
                Run(ctx, "ReadList", body => new Answer(Json(store.ReadWhere(name, null)), null)));
            app.MapPost("READ/WHERE/NAME/{name}", (HttpContext ctx, string name) =>
                Run(ctx, "ReadListFilterWhere", body => new Answer(Json(store.ReadWhere(name, Message(body, "filtro"))), null)));
            app.MapPost("READ/FIELDS/NAME/{name}", (HttpContext ctx, string name) =>
                Run(ctx, "ReadListFilterFields", body =>
                {
                    string msg = Message(body, "fields");
                    JObject fields = string.IsNullOrWhiteSpace(msg) ? new JObject() : (JObject)Parse(msg);
                    return new Answer(Json(store.ReadFields(name, fields)), null);
                }));
            app.MapGet("DELETE/NAME/{name}/GUID/{uid}", (HttpContext ctx, string name, string uid) =>
                Run(ctx, "Delete", body =>
                {
                    store.Delete(name, ParseUid(uid));
                    return new Answer(null, "True");
                }));
        }

        private class Answer
        {
            public byte[] Result;
            public string Messaggio;
            public Answer(byte[] result, string messaggio) { Result = result; Messaggio = messaggio; }
        }

        public class BadRequestException : Exception
        {
            public BadRequestException(string message) : base(message) { }
        }

        private static readonly JsonSerializerSettings UnitSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };

        // Reads the body (if any), runs the work and writes {"<op>Result":{"Result":...,"Messaggio":...}}.
        private static async Task Run(HttpContext ctx, string op, Func<JObject, Answer> work)
        {
            int status = 200;
            string text;
            try
            {
                JObject body = null;
                if (HttpMethods.IsPost(ctx.Request.Method))
                {
                    using (StreamReader reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                    {
                        string raw = await reader.ReadToEndAsync();
                        body = string.IsNullOrWhiteSpace(raw) ? new JObject() : Parse(raw) as JObject;
                        if (body == null) throw new BadRequestException("Body is not a JSON object");
                    }
                }
                Answer answer = work(body);
                JObject wrapper = new JObject();
                wrapper[op + "Result"] = new JObject
                {
                    ["Result"] = answer.Result == null ? JValue.CreateNull() : new JValue(Convert.ToBase64String(answer.Result)),
                    ["Messaggio"] = answer.Messaggio == null ? JValue.CreateNull() : new JValue(answer.Messaggio)
                };
                text = wrapper.ToString(Formatting.None);
            }
            catch (Exception ex) when (ex is BadRequestException || ex is JsonException || ex is InvalidCastException)
            {
                status = 400;
                text = ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                text = ex.Message;
            }

            ctx.Response.StatusCode = status;
            if (status != 200)
            {
                ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = Ascii(text);
                ctx.Response.ContentType = "text/plain; charset=utf-8";
            }
            else
                ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(text, Encoding.UTF8);
        }

        private static JToken Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        private static string Message(JObject body, string key)
        {
            JToken wrapped = body[key];
            if (wrapped == null || wrapped.Type != JTokenType.Object) return null;
            JToken msg = wrapped["Messaggio"];
            return msg == null || msg.Type == JTokenType.Null ? null : msg.ToString();
        }

        private static Unit UnitOf(JObject body, string key)
        {
            string msg = Message(body, key);
            if (string.IsNullOrWhiteSpace(msg)) throw new BadRequestException("Missing persist unit in '" + key + "'");
            Unit pu = JsonConvert.DeserializeObject<Unit>(msg, UnitSettings);
            if (string.IsNullOrEmpty(pu?.Name)) throw new BadRequestException("Persist unit without Name");
            return pu;
        }

        private static Guid ParseUid(string uid)
        {
            if (!Guid.TryParse(uid, out Guid g)) throw new BadRequestException("Invalid GUID: " + uid);
            return g;
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, UnitSettings));
        }

        private static byte[] Gzip(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        // Reason phrases must be one line of printable ASCII.
        private static string Ascii(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
                sb.Append(c >= 0x20 && c < 0x7f ? c : ' ');
            return sb.Length > 500 ? sb.ToString(0, 500) : sb.ToString();
        }
    }
}
