// The game's server stand-in: one small HTTP program on 127.0.0.1 for what the game asks of its servers:
// the token endpoint Fox DataHandler logs in with, the gift-code routes ValdaroDataHandler calls, the log
// intake LogglyHandler posts to, and static files for ContentLibrary.ExternalLibUrl.
// Settings (environment variables): VALDARO_SERVER_PORT (default 5057; `--urls` or ASPNETCORE_URLS win),
// VALDARO_SERVER_DATA (folder for the log file; default data/ next to the program), VALDARO_SERVER_CONTENT
// (folder of static files; default wwwroot/ next to the program), VALDARO_SERVER_GIFTCODES (the gift-code
// file; default giftcodes.json next to the program), VALDARO_SERVER_CLIENT_ID / VALDARO_SERVER_CLIENT_SECRET
// (the client DataHandler logs in as; default the host's Main scene values).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Valdaro.Services;

namespace Valdaro.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls($"http://127.0.0.1:{Setting("VALDARO_SERVER_PORT", "5057")}");
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var clientId = Setting("VALDARO_SERVER_CLIENT_ID", "MobileApp");
            var tokens = new TokenService(clientId, Setting("VALDARO_SERVER_CLIENT_SECRET", "valdaro-mobile-secret"));
            var gifts = new GiftCodeService(GiftCodeFile.Load(Setting("VALDARO_SERVER_GIFTCODES", Path.Combine(AppContext.BaseDirectory, "giftcodes.json"))), tokens, clientId);
            var logs = new LogIntake(Setting("VALDARO_SERVER_DATA", Path.Combine(AppContext.BaseDirectory, "data")));
            var content = Path.GetFullPath(Setting("VALDARO_SERVER_CONTENT", Path.Combine(AppContext.BaseDirectory, "wwwroot")));
            Directory.CreateDirectory(content);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                var auth = context.Request.Headers.Authorization.ToString();
                Console.WriteLine($"[server] {context.Request.Method} {context.Request.Path}{context.Request.QueryString}{(auth.Length > 0 ? " (" + auth.Split(' ')[0] + " token)" : "")} -> {context.Response.StatusCode}");
            });
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(content) });

            // DataHandler.Authenticate and UpdateAccessToken post the form to "{host}/" + TokenEndpoint ("Token"),
            // lowercased, as a full path.
            app.MapPost("/token", new RequestDelegate(tokens.HandleAsync));
            // CreateApiUrl: "{host}/" + _apiRootPath ("api") + "/" + the route, lowercased.
            app.MapGet("/api/" + ApiRoutes.GiftCodes.GetGiftToShare.ToLowerInvariant(), new RequestDelegate(gifts.GetGiftToShareAsync));
            app.MapPost("/api/" + ApiRoutes.GiftCodes.RedeemGift.ToLowerInvariant(), new RequestDelegate(gifts.RedeemGiftAsync));
            // LogglyHandler.SendData: http://logs-01.loggly.com/inputs/{token}/tag/Unity3D
            app.MapPost("/inputs/{token}/tag/{tag}", new RequestDelegate(logs.HandleAsync));

            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine($"[server] listening on {string.Join(", ", app.Urls)}; static files from {content}; log file {logs.FilePath}"));
            app.Run();
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
