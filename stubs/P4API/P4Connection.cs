// Stands in for P4.Net's P4Connection (P4API): a connection to a Perforce server, given by its
// port, client workspace and user. Each Run starts the p4 command line found on PATH with tagged
// output (-ztag) and reads its records; a pending changelist is made with p4 change -i.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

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
            string output;
            string[] errors = Execute(null, command, args, out output);
            return new P4RecordSet(output, errors);
        }

        /// <summary>
        /// Makes a pending changelist with the description (p4 change -i); throws with p4's errors
        /// when it is refused.
        /// </summary>
        public P4PendingChangelist CreatePendingChangelist(string description)
        {
            string output;
            string[] errors = Execute("Change:\tnew\nDescription:\n\t" + description + "\n", "change", new[] { "-i" }, out output);
            Match created = Regex.Match(output, @"Change (\d+) created");
            if (!created.Success)
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
            }
            return new P4PendingChangelist(int.Parse(created.Groups[1].Value));
        }

        /// <summary>
        /// Runs p4 with the input, when not null, on its standard input; returns its errors when it
        /// failed.
        /// </summary>
        private string[] Execute(string input, string command, string[] args, out string output)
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
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    CreateNoWindow = true
                                };
            using (Process process = Process.Start(startInfo))
            {
                if (null != input)
                {
                    process.StandardInput.Write(input);
                }
                process.StandardInput.Close();
                var errorTask = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return 0 == process.ExitCode
                           ? new string[0]
                           : errorTask.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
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
