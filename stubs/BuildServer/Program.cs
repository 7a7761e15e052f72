// Stand-in for the build server (the project settings' BuildServer/ServerHost and ServerPort),
// as Rave's build manager sends it jobs: BuildServer PORT listens on this machine's port PORT
// and takes one job a connection, as text lines:
//   BUILD build-set-name
//   PLATFORM tag-or-All Platforms
//   ELEMENT Metadata|Waves name      (one line for each build element)
//   END
// It answers with progress lines, a "Building" and a "Built" line for each element, then
// SUCCEEDED, and closes the connection. A job not in that form, or with no element, gets
// "REFUSED reason" instead. Each job and its answer are printed. Nothing is really built.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BuildServerStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: BuildServer PORT");
                return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening for jobs on port " + port);
            while (true)
            {
                using (TcpClient rave = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(rave.GetStream(), Encoding.UTF8);
                    var writer = new StreamWriter(rave.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    try
                    {
                        foreach (string line in RunJob(reader))
                        {
                            Console.WriteLine("> " + line);
                            writer.WriteLine(line);
                        }
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("Rave left: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one job and gives the lines of the answer.
        /// </summary>
        private static IEnumerable<string> RunJob(TextReader reader)
        {
            string buildSet = null, platform = null;
            var elements = new List<string>();
            string line;
            while (null != (line = reader.ReadLine()) && line != "END")
            {
                Console.WriteLine("< " + line);
                if (line.StartsWith("BUILD ") && null == buildSet)
                {
                    buildSet = line.Substring(6);
                }
                else if (line.StartsWith("PLATFORM ") && null == platform)
                {
                    platform = line.Substring(9);
                }
                else if (line.StartsWith("ELEMENT ") && line.Split(' ').Length == 3)
                {
                    elements.Add(line.Substring(8));
                }
                else
                {
                    return new[] { "REFUSED unknown line: " + line };
                }
            }
            if (null == line || null == buildSet || null == platform || 0 == elements.Count)
            {
                return new[] { "REFUSED a job needs BUILD, PLATFORM, an ELEMENT and END" };
            }

            var answer = new List<string> { "Job " + buildSet + " for " + platform };
            foreach (string element in elements)
            {
                answer.Add("Building " + element);
                answer.Add("Built " + element);
            }
            answer.Add("SUCCEEDED");
            return answer;
        }
    }
}
