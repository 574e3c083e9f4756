/*
 * Command-line host that connects to one device over Ethernet, runs the single command named by
 * the fifth argument, prints its result and disconnects. It returns 2 for fewer than five
 * arguments, 1 if connecting fails, and 0 otherwise, unknown commands included.
 */
using System;

namespace ShellyHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("Uso: ShellyHost IP PORTA LOGIN PASSWORD unlock PORTA SEGUNDOS [manual] | restart | check | users");
                return 2;
            }
            var connector = new ShellyConnector.ShellyConnector("1", "Shelly", "", args[0], int.Parse(args[1]), true, args[2], args[3],
                                                                false, false, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, false);
            // Subscribing before ConnectEthernet lets errors the connector raises during the
            // attempt be printed.
            connector.ErrorConnectingDevice += (sender, e) =>
                Console.WriteLine($"ErrorConnectingDevice: id={e.IdDevice}, nome={e.Name}, ip={e.Ip}, data={e.Date:yyyy-MM-dd HH:mm:ss}, erro={e.ErrorText}");

            var connected = connector.ConnectEthernet();
            Console.WriteLine($"ConnectEthernet: {connected}");
            if (!connected)
            {
                return 1;
            }

            switch (args[4])
            {
                case "unlock":
                    var door = int.Parse(args[5]);
                    var seconds = int.Parse(args[6]);
                    // Only an eighth argument equal to "manual" selects the four-argument
                    // overload. Seconds are passed before door, the reverse of the command line:
                    // "unlock 2 5" means door 2 and 5 seconds, sent as UnlockDoor(5, 2).
                    var unlocked = args.Length > 7 && args[7] == "manual"
                        ? connector.UnlockDoor("1", seconds, door, true)
                        : connector.UnlockDoor(seconds, door);
                    Console.WriteLine($"UnlockDoor: {unlocked}");
                    break;
                case "restart":
                    Console.WriteLine($"Restart: {connector.Restart()}");
                    break;
                case "check":
                    Console.WriteLine($"CheckConnection: {connector.CheckConnection()}");
                    break;
                case "users":
                    // Only the row count of the returned table is printed.
                    Console.WriteLine($"GetAllUserInfo: {connector.GetAllUserInfo(false, false, false).Rows.Count} usuários");
                    break;
                default:
                    Console.WriteLine("Comando desconhecido: " + args[4]);
                    break;
            }
            // Reached after every command branch, including an unknown command.
            connector.Disconnect();
            return 0;
        }
    }
}
