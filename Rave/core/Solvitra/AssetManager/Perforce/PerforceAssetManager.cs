using System;
using System.Collections.Generic;
using System.Linq;
using P4API;
using rage;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// The asset manager on a Perforce server. It connects, on its first request and on Reconnect,
    /// with the current project's settings: the server is AssetPaths/AssetServer, the workspace
    /// and user are BuildServer/AssetClient and AssetUser.
    /// </summary>
    public class PerforceAssetManager : IAssetManager
    {
        private readonly P4RequestHandler m_RequestHandler = new P4RequestHandler();

        public object RequestHandler
        {
            get { return Handler; }
        }

        private P4RequestHandler Handler
        {
            get
            {
                if (null == m_RequestHandler.Connection)
                {
                    Reconnect();
                }
                return m_RequestHandler;
            }
        }

        public bool GetLatest(string path, bool force)
        {
            if (force)
            {
                Run("sync", "-f", ToP4Path(path));
            }
            else
            {
                Run("sync", ToP4Path(path));
            }
            return true;
        }

        /// <summary>
        /// A forced get: files the workspace has are written again, so local changes to them go.
        /// </summary>
        public bool GetLatestForceErrors(string path)
        {
            return GetLatest(path, true);
        }

        /// <summary>
        /// Null for a path outside the workspace's view.
        /// </summary>
        public string GetLocalPath(string path)
        {
            return Where(path, "path");
        }

        /// <summary>
        /// A path in depot syntax (//depot/...) is its own depot path; null for a path outside the
        /// workspace's view.
        /// </summary>
        public string GetDepotPath(string path)
        {
            return path.StartsWith("//") ? path : Where(path, "depotFile");
        }

        public bool ExistsAsAsset(string path)
        {
            P4RunCmdRequest request = Request("fstat", ToP4Path(path));
            return request.Status != RequestStatus.Failed
                   && request.RecordSet.Any(record => record.Fields.ContainsKey("headAction") && !record.Fields["headAction"].Contains("delete"));
        }

        /// <summary>
        /// Asks what a sync would bring: nothing means the workspace has the latest.
        /// </summary>
        public bool HaveLatest(string path)
        {
            return !Run("sync", "-n", ToP4Path(path)).Any();
        }

        public int CreateChangelist(string description)
        {
            return Handler.Connection.CreatePendingChangelist(description).Number;
        }

        public void CheckOut(string path, int changelist)
        {
            Run(ExistsAsAsset(path) ? "edit" : "add", "-c", changelist.ToString(), path);
        }

        /// <summary>
        /// Read from fstat's otherOpen0, otherOpen1, ... fields.
        /// </summary>
        public IList<string> GetOtherOpeners(string path)
        {
            P4Record record = Run("fstat", path).FirstOrDefault();
            return null == record
                       ? new List<string>()
                       : record.Fields.Where(field => field.Key.StartsWith("otherOpen") && field.Key != "otherOpen").Select(field => field.Value).ToList();
        }

        public int GetChangelist(string path)
        {
            P4Record record = Run("fstat", path).FirstOrDefault();
            string change;
            if (null == record || !record.Fields.TryGetValue("change", out change))
            {
                return -1;
            }
            return change == "default" ? 0 : int.Parse(change);
        }

        public IDictionary<int, string> GetPendingChangelists()
        {
            return Run("changes", "-s", "pending", "-c", Handler.Connection.Client).ToDictionary(record => int.Parse(record.Fields["change"]),
                                                                                                  record => record.Fields["desc"]);
        }

        public IList<string> GetOpenedFiles(int changelist)
        {
            string change = 0 == changelist ? "default" : changelist.ToString();
            return Run("fstat", "//...").Where(record => record.Fields.ContainsKey("change") && record.Fields["change"] == change)
                                        .Select(record => record.Fields["clientFile"]).ToList();
        }

        public void Submit(int changelist)
        {
            Run("submit", "-c", changelist.ToString());
        }

        public void Revert(int changelist)
        {
            Run("revert", "-c", changelist.ToString(), "//...");
            Run("change", "-d", changelist.ToString());
        }

        public void Disconnect()
        {
            m_RequestHandler.Connection = null;
        }

        public void Reconnect()
        {
            audProjectSettings settings = Configuration.ProjectSettings;
            m_RequestHandler.Connection = new P4Connection
                                              {
                                                  Port = settings.GetAssetServer(),
                                                  Client = settings.GetBuildAssetClient(),
                                                  User = settings.GetBuildAssetUser()
                                              };
            // One request, so that a server that cannot be reached throws here.
            Where(Configuration.ObjectXmlPath, "path");
        }

        private P4RunCmdRequest Request(string command, params string[] args)
        {
            var request = new P4RunCmdRequest(command, args);
            Handler.ActionRequest(request);
            return request;
        }

        private P4RecordSet Run(string command, params string[] args)
        {
            P4RunCmdRequest request = Request(command, args);
            if (request.Status == RequestStatus.Failed)
            {
                throw new Exception(request.FormattedErrors);
            }
            return request.RecordSet;
        }

        /// <summary>
        /// The field of the path's mapping through the workspace's view, or null when unmapped.
        /// </summary>
        private string Where(string path, string field)
        {
            P4Record mapping = Run("where", ToP4Path(path)).FirstOrDefault();
            return null == mapping ? null : mapping.Fields[field];
        }

        /// <summary>
        /// A relative path is taken from the settings file's folder; a folder path, ending in a
        /// separator, becomes the Perforce path of all files below it.
        /// </summary>
        private static string ToP4Path(string path)
        {
            path = Configuration.ProjectPath(path);
            return path.EndsWith("/") || path.EndsWith("\\") ? path.TrimEnd('/', '\\') + "/..." : path;
        }
    }
}
