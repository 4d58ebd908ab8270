// Stand-in device start: the server replacement (unless DM_API_URL names one), the app booted on the Android
// stand-in with its data in DM_DATA_DIR (default ~/.deliverymobile), then one device command per stdin line.
using System;
using System.IO;
using Android.App;

string url = Environment.GetEnvironmentVariable("DM_API_URL");
if (!string.IsNullOrEmpty(url)) ApiDeliveryWorker.ApiUrl = url;
else DeliveryServer.ServerHost.Start("http://127.0.0.1:5080");
string dataDir = Environment.GetEnvironmentVariable("DM_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".deliverymobile");
try
{
    var device = Device.Boot(typeof(DeliveryMobile.StartForm).Assembly, dataDir);
    Console.Write(device.FirstScreen + device.Screen());
    for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    {
        Console.WriteLine("> " + line.Trim());
        Console.Write(device.Send(line));
    }
    device.Quit();
    return 0;
}
catch (AppCrashException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
