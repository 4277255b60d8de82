// The game's server stand-in: the log intake LogglyHandler posts to (POST /inputs/{token}/tag/{tag}, a
// url-encoded form of LogglyHandler's fields). Each post is appended as one JSON line (time received, token,
// tag, the form's fields) to logs.jsonl in the server data folder; the answer is Loggly's {"response":"ok"}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Valdaro.Server
{
    internal sealed class LogIntake
    {
        private readonly object _lock = new object();

        public LogIntake(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            FilePath = Path.GetFullPath(Path.Combine(dataFolder, "logs.jsonl"));
        }

        public string FilePath { get; }

        public async Task HandleAsync(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                await Wire.WriteAsync(context, 400, new Dictionary<string, string> { { "response", "a url-encoded form is required" } });
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var entry = new Dictionary<string, object>
            {
                { "received", DateTime.UtcNow },
                { "token", (string)context.Request.RouteValues["token"] },
                { "tag", (string)context.Request.RouteValues["tag"] },
                { "fields", form.ToDictionary(f => f.Key, f => f.Value.ToString()) }
            };
            var line = JsonConvert.SerializeObject(entry) + "\n";
            lock (_lock)
            {
                File.AppendAllText(FilePath, line);
            }
            await Wire.WriteAsync(context, 200, new Dictionary<string, string> { { "response", "ok" } });
        }
    }
}
