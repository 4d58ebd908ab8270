using System.Net.Http;
using Android.App;
using DeliveryMobile;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryMobile.Tests
{
    // The app as the device runs it: a server replacement of its own on a free loopback port, a fresh install in a
    // temporary data folder, then device commands.
    public sealed class AppRun : IDisposable
    {
        public readonly WebApplication Server;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "dm-test-" + Guid.NewGuid().ToString("N"));
        public Device Device;

        public AppRun(bool boot = true, bool serverUp = true)
        {
            // Port 0 lets the OS pick a free port; Start has already started the host, so
            // Server.Urls holds the bound address.
            Server = DeliveryServer.ServerHost.Start("http://127.0.0.1:0");
            // With serverUp false, the app points at a loopback port the stub server does not
            // listen on.
            ApiDeliveryWorker.ApiUrl = serverUp ? Server.Urls.First() + "/" : "http://127.0.0.1:9/";
            AppConfig.External = null;
            if (boot) Boot();
        }

        public string Boot() => (Device = Device.Boot(typeof(StartForm).Assembly, DataDir)).Screen();

        /// <summary>
        /// Runs every command in order and returns only the last screen. No commands throws.
        /// </summary>
        public string Send(params string[] commands) => commands.Select(c => Device.Send(c)).ToList().Last();

        public HttpClient Http => new HttpClient { BaseAddress = new Uri(Server.Urls.First()) };

        public void Dispose()
        {
            Device?.Quit();
            Server.StopAsync().Wait();
            // A missing folder also throws an IOException, so cleanup never fails a test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
