using P4API;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// A p4 command with its arguments, and once actioned its outcome.
    /// </summary>
    public class P4RunCmdRequest
    {
        public P4RunCmdRequest(string cmd, string[] args)
        {
            Command = cmd;
            Args = args;
        }

        public string Command { get; private set; }

        public string[] Args { get; private set; }

        public RequestStatus Status { get; set; }

        /// <summary>
        /// The errors Perforce gave, one a line.
        /// </summary>
        public string FormattedErrors { get; set; }

        public P4RecordSet RecordSet { get; set; }
    }
}
