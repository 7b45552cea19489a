using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace RennoVio.Tests
{
    /// <summary>The back-end stand-in (stubs/ApiServer) hosted in the test process, with a fresh copy
    /// of its seed for each test class (IClassFixture&lt;ApiFixture&gt;). Conexion keeps its base URL in a
    /// static field, so every fixture uses the one port chosen when the test assembly loads.</summary>
    public sealed class ApiFixture : IDisposable
    {
        static string url;
        WebApplication fallando;
        readonly string stateFile = Path.Combine(Directory.CreateTempSubdirectory("rennovio-api").FullName, "state.json");

        /// <summary>Before any test runs the app: points Conexion at the stand-in.</summary>
        [ModuleInitializer]
        internal static void ChoosePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("RENNOVIO_API_URL", url + "/");
        }

        public ApiFixture() => Start();

        /// <summary>The running server; Server.Datos is its data, Server.Correos the reports it mailed.</summary>
        public ApiServerHost Server { get; private set; }

        public Estado Datos => Server.Datos;

        /// <summary>Back online, with the data as it was when stopped.</summary>
        public void Start()
        {
            fallando?.StopAsync().GetAwaiter().GetResult();
            fallando = null;
            Server = ApiServerHost.Start(url, stateFile);
        }

        /// <summary>The back end fails: it answers the connection check and refuses every other request (500).</summary>
        public void Fail()
        {
            Stop();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            fallando = builder.Build();
            fallando.MapGet("/checkconnection", () => "OK");
            fallando.MapFallback(() => Results.StatusCode(500));
            fallando.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>The back end goes away: the app finds no connection.</summary>
        public void Stop() => Server.StopAsync().GetAwaiter().GetResult();

        /// <summary>A new Application.Properties file in the fixture's temporary folder, removed with it.</summary>
        public string PropertiesFile() => Path.Combine(Path.GetDirectoryName(stateFile), Guid.NewGuid().ToString("N") + ".xml");

        /// <summary>Restarts from the seed, for a test that needs untouched data.</summary>
        public void Reset()
        {
            Stop();
            File.Delete(stateFile);
            Start();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Path.GetDirectoryName(stateFile), true);
        }
    }
}
