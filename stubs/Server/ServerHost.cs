// Stand-in for the app's web service (MTDL, an OAuth host with a remote SQL executor) and for the maps
// web service the core calls: a minimal ASP.NET Core host on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>The running service; Dispose stops it.</summary>
    public sealed class ServerHandle : IDisposable
    {
        private readonly WebApplication app;
        private readonly ServerDatabase database;
        public string BaseAddress { get; }

        internal ServerHandle(WebApplication app, ServerDatabase database, string baseAddress)
        {
            this.app = app;
            this.database = database;
            BaseAddress = baseAddress;
        }

        /// <summary>Blocks until the service is told to stop (Ctrl+C, SIGTERM).</summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            database.Dispose();
        }
    }

    public static class ServerHost
    {
        public const string VersionNumber = "1.0.0.0";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Server -- PORT [DATAFOLDER]");
                return 1;
            }
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using (ServerHandle server = Start(port, dataFolder))
            {
                Console.WriteLine("Listening on " + server.BaseAddress + " (data in " + dataFolder + "). Press Ctrl+C to stop.");
                server.WaitForShutdown();
            }
            return 0;
        }

        /// <summary>
        /// Starts the service on 127.0.0.1:port with its SQLite file in dataFolder (built from schema.sql and
        /// seed.sql when the folder has none). maxRequestLength is what GETMAXREQUESTLENGTH reports.
        /// </summary>
        public static ServerHandle Start(int port, string dataFolder, int maxRequestLength = 4194304)
        {
            var database = new ServerDatabase(dataFolder);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                options.Limits.MaxRequestBodySize = null;
            });
            var app = builder.Build();
            var service = new Service(database, maxRequestLength);
            Procedures.MapsBaseAddress = "http://127.0.0.1:" + port + "/maps/api/";

            app.MapPost("/Token", service.Token);
            app.MapGet("/api/Account/UserInfo", service.UserInfo);
            app.MapGet("/api/Account/ExternalLogins", () => Results.Content("[]", "application/json"));
            app.MapPost("/api/Account/Register", service.Register);
            app.MapPost("/api/Account/Logout", service.Logout);
            app.MapPost("/api/ASTEEWS/ExecuteQuery", service.ExecuteQuery);
            app.MapPost("/api/ASTEEWS/ExecuteScalar", service.ExecuteScalar);
            app.MapPost("/api/ASTEEWS/ExecuteNonQuery", service.ExecuteNonQuery);
            app.MapPost("/api/ASTEEWS/ExecuteQueryReceipt", service.ExecuteQueryReceipt);
            app.MapGet("/maps/api/directions/json", service.Directions);
            app.MapGet("/maps/api/place/autocomplete/json", service.Autocomplete);
            app.MapGet("/maps/api/geocode/json", service.Geocode);

            app.StartAsync().GetAwaiter().GetResult();
            return new ServerHandle(app, database, "http://127.0.0.1:" + port + "/");
        }
    }
}
