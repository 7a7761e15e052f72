// Stand-in for the running game that Rave's remote control (Rave.RemoteControl.RemoteControl)
// talks to: Game [-port N] [type name]. It connects to Rave on this machine (port 48110, Rave's
// RemoteControl.Port, unless -port gives another), prints each command line Rave sends, and, when
// given a metadata type and an object name, first asks Rave to show that object: it sends
// VIEW_OBJECT with the hashes (rage.ToolLib.Hash) of the two. It ends when Rave closes the
// connection.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using rage.ToolLib;

namespace GameStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = 48110;
            int first = 0;
            if (args.Length >= 2 && args[0] == "-port")
            {
                port = int.Parse(args[1]);
                first = 2;
            }
            if (args.Length - first != 0 && args.Length - first != 2)
            {
                Console.Error.WriteLine("Usage: Game [-port N] [type name]");
                return 1;
            }

            TcpClient rave;
            try
            {
                rave = new TcpClient("127.0.0.1", port);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("Rave is not listening on port " + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Connected to Rave on port " + port);

            using (rave)
            {
                if (args.Length - first == 2)
                {
                    string request = "VIEW_OBJECT " + new Hash { Value = args[first] }.Key + " " + new Hash { Value = args[first + 1] }.Key;
                    byte[] bytes = Encoding.UTF8.GetBytes(request + "\n");
                    rave.GetStream().Write(bytes, 0, bytes.Length);
                    Console.WriteLine("Sent " + request + " (" + args[first] + " " + args[first + 1] + ")");
                }

                var reader = new StreamReader(rave.GetStream(), Encoding.UTF8);
                string line;
                try
                {
                    while (null != (line = reader.ReadLine()))
                    {
                        Console.WriteLine("Received " + line);
                    }
                }
                catch (IOException)
                {
                    // Rave reset the connection: it has gone as well.
                }
            }
            Console.WriteLine("Rave closed the connection");
            return 0;
        }
    }
}
