// A stand-in for the app's care service, written for this project: an ASP.NET Core server on
// 127.0.0.1 that signs patients in, hands out bearer tokens, serves schedules, surveys,
// education items and the help request series, and stores what the app sends. Every stored item
// is written on one line to standard output and kept in Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CareServer
{
    public partial class CareService : IAsyncDisposable
    {
        // A patient user signed in to an account.
        class Signin
        {
            public Account Account;
            public PatientUser User;
        }

        class VideoSession
        {
            public int PatientID;
            public int SchedID;
            public bool Active;
        }

        readonly CareData data;
        readonly object sync = new object();
        readonly List<string> log = new List<string>();
        // Bearer token -> who it was issued to.
        readonly Dictionary<string, Signin> tokens = new Dictionary<string, Signin>();
        // "account|app id" -> the last sign-in from that app id.
        readonly Dictionary<string, Signin> signins = new Dictionary<string, Signin>();
        readonly HashSet<int> completed = new HashSet<int>();
        // Schedule id -> question id -> answer.
        readonly Dictionary<int, Dictionary<int, string>> answers = new Dictionary<int, Dictionary<int, string>>();
        readonly Dictionary<string, VideoSession> videoSessions = new Dictionary<string, VideoSession>();
        // Patient id -> paired devices.
        readonly Dictionary<int, List<BioDevice>> devices = new Dictionary<int, List<BioDevice>>();
        readonly HashSet<string> vucaTokens = new HashSet<string>();

        public WebApplication App { get; private set; }

        // The address it listens on, e.g. "http://127.0.0.1:5080".
        public string Url { get; private set; }

        // Raised with each line that is added to Log.
        public event Action<string> Logged;

        public IReadOnlyList<string> Log
        {
            get
            {
                lock (sync)
                {
                    return log.ToList();
                }
            }
        }

        CareService(CareData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Starts the care service on 127.0.0.1 at port (0 picks a free one; Url tells which) with
        /// the data in dataFile, by default caredata.json beside the program.
        /// </summary>
        public static CareService Start(int port, string dataFile = null)
        {
            var service = new CareService(CareData.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "caredata.json")));
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            service.App = builder.Build();
            service.MapRoutes(service.App);
            service.App.StartAsync().GetAwaiter().GetResult();
            service.Url = service.App.Urls.First();
            return service;
        }

        public async Task StopAsync()
        {
            await App.StopAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }

        void Write(string line)
        {
            lock (sync)
            {
                log.Add(line);
            }
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        // Writes "WHAT name=value ..." on one line; values with spaces are quoted, long ones cut.
        void Write(string what, params (string Name, object Value)[] fields)
        {
            var parts = new List<string> { what };
            foreach (var field in fields)
            {
                string value = Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
                value = value.Replace("\r", " ").Replace("\n", " ");
                if (value.Length > 80)
                {
                    value = value.Substring(0, 80) + "...(" + value.Length + " chars)";
                }
                if (value.Contains(' ') || value == "")
                {
                    value = "\"" + value + "\"";
                }
                parts.Add(field.Name + "=" + value);
            }
            Write(string.Join(" ", parts));
        }

        string IssueToken(Signin signin)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (sync)
            {
                tokens[token] = signin;
            }
            return token;
        }

        // Who the request's bearer token was issued to; null when it has none or an unknown one.
        Signin Authorized(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            lock (sync)
            {
                return tokens.TryGetValue(header.Substring(7).Trim(), out var signin) ? signin : null;
            }
        }

        static string Str(JsonElement body, string name)
        {
            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty(name, out var value))
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString()
                : value.ValueKind == JsonValueKind.Null ? null : value.GetRawText();
        }

        static int Int(JsonElement body, string name)
        {
            int.TryParse(Str(body, name), out int value);
            return value;
        }
    }
}
