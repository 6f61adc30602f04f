/*
 * Stand-in for I/O hubs on the network: starts two simulated hubs (a 4-motor and a 2-motor model)
 * with discovery on 127.0.0.1 port 44818, or the address and port given as arguments, and runs
 * until Enter is pressed (when run from a terminal) or the process is stopped.
 */
using System.Net;
using IoHubStandIn;

var address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
var port = args.Length > 1 ? int.Parse(args[1]) : 44818;

using var standIn = new HubStandIn(address, port);
standIn.AddHub(new SimulatedHub("Cell A", 11, [0x00, 0x50, 0xC2, 0x10, 0x00, 0x01], 1001, address: address));
standIn.AddHub(new SimulatedHub("Cell B", 12, [0x00, 0x50, 0xC2, 0x10, 0x00, 0x02], 1002, address: address));

Console.WriteLine($"I/O hub stand-in: discovery on {standIn.DiscoveryEndPoint}");
foreach (var hub in standIn.Hubs)
    Console.WriteLine($"  {hub.Name} (product code {hub.ProductCode}) on {hub.Address}:{hub.Port}");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
if (!Console.IsInputRedirected)
    _ = Task.Run(() => { Console.ReadLine(); stop.Set(); });
stop.Wait();
