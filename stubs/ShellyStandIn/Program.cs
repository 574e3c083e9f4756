// Stand-in for a Shelly device and Shelly Cloud: starts them from the command line.
using System;
using System.Collections.Generic;

namespace ShellyStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            using (var device = new ShellyDevice(options.GetValueOrDefault("--device-id", "shellyplus1-standin"), options.GetValueOrDefault("--user", "admin"),
                                                 options.GetValueOrDefault("--password"), options.GetValueOrDefault("--auth-key")))
            {
                device.Start(int.Parse(options.GetValueOrDefault("--port", "80")), int.Parse(options.GetValueOrDefault("--cloud-port", "443")));
                Console.WriteLine($"Dispositivo Shelly (stand-in) {device.DeviceId} em http://127.0.0.1:{device.Port}"
                                  + (device.CloudPort > 0 ? $", Shelly Cloud (stand-in) em https://{ShellyCloud.HostName}:{device.CloudPort}" : ""));
                device.WaitForShutdown();
            }
        }
    }
}
