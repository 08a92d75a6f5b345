// Console start of the sensor stand-in: SensorStandIn [register map path] [tcp port]
using System;
using System.Threading;

namespace SensorStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string map = args.Length > 0 ? args[0] : null;
            int port = args.Length > 1 ? int.Parse(args[1]) : 502;
            using (var sensor = new StandInSensor(map))
            {
                sensor.StartTcp(port);
                sensor.StartRtu();
                Console.WriteLine($"Modbus TCP: 127.0.0.1:{sensor.TcpPort}");
                Console.WriteLine($"Modbus RTU: {sensor.PtyPath}");
                try
                {
                    sensor.StartUdp();
                    Console.WriteLine($"Device search: 127.0.0.1:{StandInSensor.UdpPort}/udp");
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    Console.WriteLine($"Device search not served: {e.Message}");
                }
                Console.WriteLine("Ctrl+C stops.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
