// Stand-in for the delivery + bonus server, run alone: dotnet run --project stubs/DeliveryServer -- --urls http://127.0.0.1:5080
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;

int i = Array.IndexOf(args, "--urls");
var app = DeliveryServer.ServerHost.Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
Console.WriteLine("DeliveryServer: " + app.Urls.First());
app.WaitForShutdown();
