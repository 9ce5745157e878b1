// Uses the SpeedyAPI64 interop library: creates the Speedy 64-bit COM component, subscribes its
// events, connects and logs on. It needs that component registered on the machine.
using System;
using SpeedyAPI64;

namespace SpeedyAPI64Example
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Four arguments with a numeric port are required; otherwise the program exits with 1.
            if (args.Length != 4 || !int.TryParse(args[1], out int port))
            {
                Console.WriteLine("usage: SpeedyAPI64Example <host> <port> <id> <password>");
                return 1;
            }
            OrderConnectionClass conn;
            try
            {
                // Creating the class fails where the component is not registered. Any exception
                // here gives exit code 2.
                conn = new OrderConnectionClass();
            }
            catch (Exception e)
            {
                Console.WriteLine("The Speedy 64-bit COM component cannot be created here: " + e.Message);
                return 2;
            }
            // The logon waits for OnConnected, so it is sent only once the connection is made.
            conn.OnConnected += () => conn.Logon(args[2], args[3], "", ConnectionTypeEnum.ctBoth);
            conn.OnDisconnected += () => Console.WriteLine("disconnected");
            conn.OnLogonReply += (message, result, connectionID) => Console.WriteLine($"logon: {result} {message} ({connectionID})");
            conn.OnExecutionReport += (report, dup) => Console.WriteLine($"execution report ({dup})");
            // The handlers are added before Create and Connect, so OnConnected, which starts the
            // logon, is not missed.
            conn.Create("SpeedyAPI64Example");
            conn.Connect(args[0], port);
            Console.WriteLine("press Enter to quit");
            Console.ReadLine();
            // Closes in the reverse order of Create and Connect.
            conn.Disconnect();
            conn.Destroy();
            return 0;
        }
    }
}
