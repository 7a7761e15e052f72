// Stands in for P4.Net's P4Connection (P4API): a connection to a Perforce server, given by its
// port, client workspace and user. Each Run starts the p4 command line found on PATH with tagged
// output (-ztag) and reads its records.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace P4API
{
    public class P4Connection
    {
        /// <summary>
        /// The server (p4 -p); left out when empty, so p4 uses its own setting.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// The client workspace (p4 -c); left out when empty.
        /// </summary>
        public string Client { get; set; }

        /// <summary>
        /// The user (p4 -u); left out when empty.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Runs a p4 command and returns its records; what p4 wrote to its error stream, when it
        /// failed, is in the record set's Errors.
        /// </summary>
        public P4RecordSet Run(string command, params string[] args)
        {
            var arguments = new List<string>();
            AddOption(arguments, "-p", Port);
            AddOption(arguments, "-c", Client);
            AddOption(arguments, "-u", User);
            arguments.Add("-ztag");
            arguments.Add(command);
            arguments.AddRange(args);

            var startInfo = new ProcessStartInfo("p4", string.Join(" ", arguments.Select(Quote)))
                                {
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    CreateNoWindow = true
                                };
            using (Process process = Process.Start(startInfo))
            {
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                string[] errors = 0 == process.ExitCode
                                      ? new string[0]
                                      : errorTask.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return new P4RecordSet(output, errors);
            }
        }

        private static void AddOption(List<string> arguments, string option, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                arguments.Add(option);
                arguments.Add(value);
            }
        }

        private static string Quote(string argument)
        {
            return argument.IndexOf(' ') < 0 && argument.Length > 0 ? argument : "\"" + argument + "\"";
        }
    }
}
