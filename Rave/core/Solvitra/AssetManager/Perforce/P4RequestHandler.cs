using System;
using P4API;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Perforce.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    public class P4RequestHandler : IP4RequestHandler
    {
        /// <summary>
        /// The connection requests run on; set by the asset manager when it connects.
        /// </summary>
        public P4Connection Connection { get; set; }

        public void ActionRequest(P4RunCmdRequest request)
        {
            request.RecordSet = Connection.Run(request.Command, request.Args);
            request.FormattedErrors = string.Join(Environment.NewLine, request.RecordSet.Errors);
            request.Status = request.RecordSet.Errors.Length > 0 ? RequestStatus.Failed : RequestStatus.Succeeded;
        }
    }
}
