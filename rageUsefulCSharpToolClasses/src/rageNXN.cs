using System;

using NxNXMLHELPERLib;
using NAMESPACELib;

using Microsoft.Win32;

using System.Windows.Forms;

using System.DirectoryServices;
using System.IO;

using System.Collections;
using System.Collections.Generic;

namespace rageUsefulCSharpToolClasses
{
/// <summary>
    /// This class provides a wrapper around the Alienbrain Command Interface
    /// </summary>
    public class rageNXN
    {

        /// <summary>
        /// Adds a project to the Virtual Project List
        /// </summary>
        /// <param name="strProjectName">The name of the project eg. Data</param>
        /// <param name="strProjectFileName">The full AlienBrain path to the project</param>
        /// <param name="strHostName">The Server running alienbrain</param>
        /// <param name="strUsername">The name of user for the host</param>
        /// <param name="strHostingServer">The Server running alienbrain</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns></returns>
		public static void AddProject( string strProjectName, 
									   string strProjectFileName, 
									   string strHostName, 
									   string strUsername, 
									   string strHostingServer,
                                       out rageStatus obStatus)
        {
            // CreateSubKey opens the key if it already exists, so registering a project name again
            // overwrites its values instead of failing. The project name becomes one level of the
            // key path.
            RegistryKey obKey = Registry.CurrentUser.CreateSubKey(@"Software\NxN\alienbrain_client\Workspace"+@"\"+strProjectName);
		                     
            obKey.SetValue("Filename",strProjectFileName);
		  
		    // set the server and password now			
		    obKey.SetValue("Hostname",strHostName);
		    obKey.SetValue("NxNUsername",strUsername);
		    // An empty password is always written here. Any earlier value under this project is
		    // replaced.
		    obKey.SetValue("NxNPassword","");
		    obKey.SetValue("HostingServer",strHostingServer);
            obKey.Close();

            // Success is always returned. A registry error is thrown as an exception instead of
            // being reported through obStatus.
            obStatus = new rageStatus();
        }

        /// <summary>
        /// Logs on to a project.
        /// </summary>
        /// <param name="strProject"></param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns></returns> 
		public static void LogonToProject(string strServer, string strProject, string userName, out rageStatus obStatus)
		{
            // A project counts as logged on when it appears in this list. Only the project name is
            // compared, so a second logon to the same project with a different server or user
            // returns success without loading anything.
            foreach (rageAlienBrainSourceControlProvider obProvider in sm_currentProviders)
            {
                if (strProject == obProvider.ProjectOrWorkspace)
                {
                    obStatus = new rageStatus();
                    return;
                }
            }

			// Each command builds a fresh parameter object and calls Reset before setting the
			// command and its inputs.
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "ProjectLoadEx";
			obNxNXMLParameter.Command = strCommandName;

			obNxNXMLParameter.set_ParamIn( "Name", strProject );
			obNxNXMLParameter.set_ParamIn( "Username", userName );
            obNxNXMLParameter.set_ParamIn("Hostname", strServer);
			// Both dialog flags are off, so the load runs without asking the user anything.
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );
            obNxNXMLParameter.set_ParamIn("TimeSyncPolicy", "Always");

			obNxNXMLParameter.VerboseLevel = 4;
			// The XML reply replaces the request XML. WasSuccessful and the output parameters are
			// then read from that reply.
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\", strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("An error occurred logging in to "+strProject);
				// RestoreDialogs is called on both the failure path and the success path.
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();

            // The provider is recorded only after ProjectLoadEx succeeds, so a failed logon can be
            // retried and will reload the project.
            sm_currentProviders.Add(new rageAlienBrainSourceControlProvider(strServer, strProject, userName));
		}

        /// <summary>
        /// Logs off from a project.
        /// </summary>
        /// <param name="strProject"></param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns></returns> 
        public static void LogoffFromProject(string strProject, out rageStatus obStatus)
        {
            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
            obNxNXMLParameter.Reset();

            string strCommandName = "ProjectUnloadEx";
            obNxNXMLParameter.Command = strCommandName;

            obNxNXMLParameter.set_ParamIn("Name", strProject);
            
            obNxNXMLParameter.VerboseLevel = 4;
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(@"\Workspace\", strCommandName,
                obNxNXMLParameter.XML, 0);

            if (obNxNXMLParameter.WasSuccessful == 0)
            {
                obStatus = new rageStatus("An error occurred logging off "+strProject);
                obNxNXMLParameter.RestoreDialogs();
                return;
            }

            obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();

            // Only the first entry with a matching name is removed. Logging off a project that was
            // never recorded here still reports success once the unload succeeds.
            for (int i = 0; i < sm_currentProviders.Count; i++)
            {
                if (strProject == sm_currentProviders[i].ProjectOrWorkspace)
                {
                    sm_currentProviders.RemoveAt(i);
                    return;
                }
            }
        }
		
        /// <summary>
        /// Returns the local path for a specified alienbrain path.
        /// </summary>
        /// <param name="strABPath">The full AlienBrain path to the project</param>
        /// <returns>The local path of the project eg C:\alienbrainWS\data\Models</returns>
        public static string GetWorkingPath(string strABPath)
        {
            // This returns whatever the namespace reports for LocalPath, with no status. The path
            // is passed exactly as given, without the "\Workspace\" prefix the other methods add.
            return obNxNNamespace.GetProperty(strABPath, "LocalPath");
        }

        /// <summary>
        /// Sets the local path for a specified path in alienbrain.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strLocalLocation">THe location that you want to have the AlienBrain files in eg. C:\alienbrainWS\data\Models</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>		
		public static void SetWorkingPath(string strAlienBrainPath,string strLocalLocation, out rageStatus obStatus)
		{
            string			strCommandName = "SetWorkingPath";
            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
            obNxNXMLParameter.Reset();

            obNxNXMLParameter.Command = strCommandName;
            obNxNXMLParameter.set_ParamIn("Path", strLocalLocation);

			obNxNXMLParameter.VerboseLevel = 4;
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 1 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				// The reply XML is appended to the error so that the server's reason is visible to
				// the caller.
				obStatus = new rageStatus("Error unable to set working folder of "+ strAlienBrainPath + " to " + strLocalLocation+"\n"+obNxNXMLParameter.XML);
				return;
			}

            obStatus = new rageStatus();
		}

        /// <summary>
        /// Performs a GetLatest on the specified alienbrain folder
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>				
		public static void GetLatest(	string strAlienBrainPath,
                                        out rageStatus obStatus )
		{
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "GetLatest";
			obNxNXMLParameter.Command = strCommandName;

            // This fixed set of GetLatest options is the same as in the overload below, except
            // that this one also sends MergeIfNecessary and always hides the dialogs.
            obNxNXMLParameter.set_ParamIn( "CreateDirectoryStructureOnly", "0" );
            obNxNXMLParameter.set_ParamIn( "ApplyOnlyToExisting", "0" );
            obNxNXMLParameter.set_ParamIn( "ForceUpdate", "0" );
            obNxNXMLParameter.set_ParamIn( "OverwriteCheckedOut", "1" );
            obNxNXMLParameter.set_ParamIn( "OverwriteWritable", "2" );
            obNxNXMLParameter.set_ParamIn( "OverwriteChangedReadonly", "2" );
            obNxNXMLParameter.set_ParamIn( "FileTimePolicy", "0" );
            obNxNXMLParameter.set_ParamIn( "MergeIfNecessary", "3" );
			obNxNXMLParameter.set_ParamIn( "SmartGet", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );

			obNxNXMLParameter.VerboseLevel = 4;
            // Callers may pass backslashes, or a path without the workspace root. For example,
            // "rage\art" becomes "/Workspace/rage/art", and a path already starting with
            // "/Workspace/" is left unchanged.
            strAlienBrainPath = strAlienBrainPath.Replace("\\","/");
            if (!strAlienBrainPath.StartsWith("/Workspace/"))
            {
                strAlienBrainPath = @"/Workspace/" + strAlienBrainPath;
            }
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strAlienBrainPath, strCommandName,
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred getting latest "+strAlienBrainPath);
                // The raw reply is written to the console, because the status message carries only
                // the path.
                System.Console.WriteLine(obNxNXMLParameter.XML);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Performs GetLatest and sets the working path so everything is in the right place.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strLocalLocation">THe location that you want to have the AlienBrain files in eg. C:\alienbrainWS\data\Models</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>				
        public static void GetLatest(	string strAlienBrainPath,
                                        string strLocalLocation,
                                        out rageStatus obStatus )
        {
            GetLatest(strAlienBrainPath, strLocalLocation, true, out obStatus);
        }

        /// <summary>
        /// Performs GetLatest and sets the working path so everything is in the right place.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strLocalLocation">THe location that you want to have the AlienBrain files in eg. C:\alienbrainWS\data\Models</param>
        /// <param name="bShowDialog"> Whether or not to show the busy dialog box </param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>				
		public static void GetLatest(	string strAlienBrainPath,
										string strLocalLocation,
                                        bool bShowDialog,
                                        out rageStatus obStatus )
		{
            // The current working path is captured before it is changed, so it can be put back
            // after the get below.
            string strPrevWorkingPath = GetWorkingPath(strAlienBrainPath);

            string strCommandName = "SetWorkingPath";
            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
            obNxNXMLParameter.Reset();

            obNxNXMLParameter.Command = strCommandName;
            obNxNXMLParameter.set_ParamIn("Path", strLocalLocation);

            obNxNXMLParameter.VerboseLevel = 4;
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strAlienBrainPath, strCommandName,
                obNxNXMLParameter.XML, 1);
            if (obNxNXMLParameter.WasSuccessful == 0)
            {
                obStatus = new rageStatus("Error unable to set working folder of " + strAlienBrainPath + " to " + strLocalLocation + "\n" + obNxNXMLParameter.XML);
                return;
            }

			// Reset clears the SetWorkingPath parameters so that only the GetLatest parameters are
			// sent with the next command.
			obNxNXMLParameter.Reset( );

			strCommandName = "GetLatest";
			obNxNXMLParameter.Command = strCommandName;

            obNxNXMLParameter.set_ParamIn("CreateDirectoryStructureOnly", "0");
            obNxNXMLParameter.set_ParamIn("ApplyOnlyToExisting", "0");
            obNxNXMLParameter.set_ParamIn("ForceUpdate", "0");
            obNxNXMLParameter.set_ParamIn("OverwriteCheckedOut", "1");
            obNxNXMLParameter.set_ParamIn("OverwriteWritable", "2");
            obNxNXMLParameter.set_ParamIn("OverwriteChangedReadonly", "2");
            obNxNXMLParameter.set_ParamIn("FileTimePolicy", "0");
			obNxNXMLParameter.set_ParamIn( "SmartGet", "0" );
            obNxNXMLParameter.set_ParamIn("ShowDialog", bShowDialog ? "1" : "0");
            obNxNXMLParameter.set_ParamIn("ShowMainDialog", bShowDialog ? "1" : "0");
            // This is the only GetLatest here that sends ForceLatestVersion. The path-only
            // overload does not send it.
            obNxNXMLParameter.set_ParamIn("ForceLatestVersion", "1");

			obNxNXMLParameter.VerboseLevel = 4;
            // The path is normalised only after SetWorkingPath has run. That command used the
            // caller's form, while the get and the restore below use the "/Workspace/..." form.
            strAlienBrainPath = strAlienBrainPath.Replace("\\","/");
            if (!strAlienBrainPath.StartsWith("/Workspace/"))
            {
                strAlienBrainPath = @"/Workspace/"+strAlienBrainPath;
            }
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strAlienBrainPath, strCommandName,
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred getting latest "+strAlienBrainPath);
                System.Console.WriteLine(obNxNXMLParameter.XML);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

            // This restores the working path captured at the start. At this point the files are
            // already in strLocalLocation, so a failure here is reported even though the get
            // itself worked.
            strCommandName = "SetWorkingPath";
            obNxNXMLParameter.Reset();

            obNxNXMLParameter.Command = strCommandName;
            obNxNXMLParameter.set_ParamIn("Path", strPrevWorkingPath);

            obNxNXMLParameter.VerboseLevel = 4;
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strAlienBrainPath, strCommandName,
                obNxNXMLParameter.XML, 1);
            if (obNxNXMLParameter.WasSuccessful == 0)
            {
                obStatus = new rageStatus("Error unable to set working folder of " + strAlienBrainPath + " to " + strPrevWorkingPath + "");
                return;
            }

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Performs a check-out on the specified file in the specific place in AlienBrain.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="bGetLocal">Whether or not to get the local copy of the file</param>
        /// <param name="strLocalLocation">THe location that you want to have the AlienBrain files in eg. C:\alienbrainWS\data\Models</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void CheckOutFile(	string strAlienBrainPath,
                                            string strLocalLocation,
                                            bool bGetLocal,
                                            out rageStatus obStatus )
		{
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "CheckOut";
			obNxNXMLParameter.Command = strCommandName;

            // An empty location leaves CheckOutPath out of the request entirely instead of sending
            // it as an empty value.
            if (strLocalLocation != "")
            {
                obNxNXMLParameter.set_ParamIn( "CheckOutPath", strLocalLocation );
            }
			
			obNxNXMLParameter.set_ParamIn( "GetLocal", bGetLocal ? "1" : "0" );
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );
		
			obNxNXMLParameter.VerboseLevel = 4;

			// This and the later single-file commands prefix "\Workspace\" without normalising, so
			// they expect a project-relative path such as "rage/art/a.mb".
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\"+strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred checking out "+strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Performs an undo of a check out the specified asset, this may or may not revert to the server copy, and may prompt the user to find out
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="bPromptUser">Whether or not to prompt the user to see whether or not they want to revert to the server copy</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void UndoCheckOutFile(	string strAlienBrainPath,
                                                bool bPromptUser,
                                                out rageStatus obStatus )
		{
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "UndoCheckOut";
			obNxNXMLParameter.Command = strCommandName;

			// bPromptUser only chooses between the two UpdatePolicy values. Dialogs stay hidden
			// either way.
			obNxNXMLParameter.set_ParamIn( "UpdatePolicy", bPromptUser ? "4" : "3" );
			
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );

			obNxNXMLParameter.VerboseLevel = 4;
			
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\"+strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred trying to undo check out "+strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Performs a check-in on the file from the specified alienbrain location.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strLocalLocation"></param>
        /// <param name="strComment">The comment You wish to check-in with eg "This file is now completely awesome"</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void CheckInFile(	string strAlienBrainPath,
                                        string strLocalLocation,
                                        string strComment,
                                        out rageStatus obStatus )
		{
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "CheckIn";
			obNxNXMLParameter.Command = strCommandName;

            // As with check-out, an empty location means no Filename parameter is sent.
            if (strLocalLocation != "")
            {
                obNxNXMLParameter.set_ParamIn( "Filename", strLocalLocation );
            }
            
			obNxNXMLParameter.set_ParamIn( "Comment", strComment );
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );

			obNxNXMLParameter.VerboseLevel = 4;
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\"+strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred checking in "+strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Renames an asset in alienbrain
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strNewName">The name you wish to give the asset eg. /rage/Models/cube1.mb</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void RenameFile(	string strAlienBrainPath,
                                        string strNewName,
                                        out rageStatus obStatus )
		{
			NxNXMLParameter	obNxNXMLParameter = new NxNXMLParameterClass( );
			obNxNXMLParameter.Reset( );

			string			strCommandName = "Rename";
			obNxNXMLParameter.Command = strCommandName;

			obNxNXMLParameter.set_ParamIn( "Name", strNewName );
			
			// GetLocal is always sent as "0" for a rename.
			obNxNXMLParameter.set_ParamIn( "GetLocal", "0" );


			obNxNXMLParameter.VerboseLevel = 4;
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\"+strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred renaming "+strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Imports a new asset into alienbrain.
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strLocalLocation"></param>
        /// <param name="strComment">The comment you want to have when importing the file eg "This is awesome"</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
		public static void Import(	string strAlienBrainPath,
									string strLocalLocation,
									string strComment,
                                    out rageStatus obStatus
                                    )
		{
            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
			obNxNXMLParameter.Reset( );

			string			strCommandName = "Import";
			obNxNXMLParameter.Command = strCommandName;

			// Unlike check-out and check-in, LocalPath is always sent here, even when it is empty.
			obNxNXMLParameter.set_ParamIn( "LocalPath", strLocalLocation );
			obNxNXMLParameter.set_ParamIn( "Comment", strComment );
			obNxNXMLParameter.set_ParamIn( "ShowDialog", "0" );
			obNxNXMLParameter.set_ParamIn( "ShowMainDialog", "0" );

			obNxNXMLParameter.VerboseLevel = 4;
			obNxNXMLParameter.XML = obNxNNamespace.RunCommand( @"\Workspace\"+strAlienBrainPath, strCommandName, 
				obNxNXMLParameter.XML, 0 );
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred importing "+strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return;
			}

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
		}

        /// <summary>
        /// Gets the list of available branches that a given workspace or project has
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>A '|' delimited string list of the branch names and handles</returns>
		public static string GetAvailableBranches(	string strAlienBrainPath,
                                                    out rageStatus obStatus )
		{
            // The first segment of the path names the project. For example, "rage/art/test/" gives
            // "/Workspace/rage". The path must contain a '/', because IndexOf returns -1 otherwise
            // and Substring throws ArgumentOutOfRangeException.
            string strWorkspace = "/Workspace/" + strAlienBrainPath.Substring(0, strAlienBrainPath.IndexOf("/"));
            string strNamespaceUserFolder = obNxNNamespace.GetProperty(strWorkspace, "UserFolder");
            // The last character of UserFolder is dropped before it is appended to the workspace.
            // For example, a UserFolder of "/Users/" gives "/Workspace/rage/Users". An empty
            // UserFolder makes Substring throw.
            string strNamespaceBranchesFolder = strWorkspace + strNamespaceUserFolder.Substring(0,strNamespaceUserFolder.Length-1);

            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
			obNxNXMLParameter.Reset( );

			string			strCommandName = "NxNBranch_GetBranchesForUser";
			obNxNXMLParameter.Command = strCommandName;

			obNxNXMLParameter.VerboseLevel = 4;
            // The branches command is run on the backslash form of the folder path.
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strNamespaceBranchesFolder.Replace("/","\\"), strCommandName,
                obNxNXMLParameter.XML, 0);
			if ( obNxNXMLParameter.WasSuccessful == 0 )
			{
				obStatus = new rageStatus("A problem occurred getting branches for " + strAlienBrainPath);
				obNxNXMLParameter.RestoreDialogs();
				return "";
			}

            string strReturnString = obNxNXMLParameter.get_ParamOut("Branches");

			obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();

            return strReturnString;
		}

        /// <summary>
        /// Sets the active branch for the workspace or project specified to the branch given
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="strBranchName">The name of the branch to set the active branch to</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void SetActiveBranch(	string strAlienBrainPath,
                                            string strBranchName,
                                            out rageStatus obStatus )
		{
            string strBranches = GetAvailableBranches(strAlienBrainPath, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // The reply alternates name and handle, as in "Main|12|Dev|15". The loop steps by two,
            // reading names at even indexes and each handle from the slot after its name.
            string[] astrBranches = strBranches.Split('|');
            string strBranchID = "";
            string strAvailableBranches = "";
            for (int i = 0; i < astrBranches.Length; i += 2)
            {
                if (astrBranches[i] == strBranchName)
                {
                    strBranchID = astrBranches[i + 1];
                    break;
                }
                else
                {
                    // Names are collected only for the entries before a match. They are used only
                    // in the not-found message.
                    strAvailableBranches += " \"" + astrBranches[i] + "\"";
                }
            }

            // An empty handle means no name matched exactly, since the comparison is
            // case-sensitive. The active branch is then left unchanged.
            if (strBranchID == "")
            {
                obStatus = new rageStatus("Unable to find Branch " + strBranchName + " available branches are " + strAvailableBranches);
                return;
            }

            string strWorkspace = "/Workspace/" + strAlienBrainPath.Substring(0, strAlienBrainPath.IndexOf("/"));

            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
            obNxNXMLParameter.Reset();

            string strCommandName = "NxNBranch_SetActiveBranches";
            obNxNXMLParameter.Command = strCommandName;

            // Only the one handle found above is sent as the active branch set.
            obNxNXMLParameter.set_ParamIn("Handles", strBranchID);

            obNxNXMLParameter.VerboseLevel = 4;
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strWorkspace, strCommandName,
                obNxNXMLParameter.XML, 0);
            if (obNxNXMLParameter.WasSuccessful == 0)
            {
                obStatus = new rageStatus("A problem occurred importing " + strAlienBrainPath);
                obNxNXMLParameter.RestoreDialogs();
                return;
            }

		    obNxNXMLParameter.RestoreDialogs();
            obStatus = new rageStatus();
         }

        /// <summary>
        /// Checks whether a file or folder exists in alienbrain or not
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>true if the item exists in AB, false if there is no info on it</returns>
		public static bool FileExists( string strAlienBrainPath, out rageStatus obStatus )
        {
            // The author is essentially the create-by, if it doesn't have a create by, it doesn't exist (at least not that we know more about it)
            obStatus = new rageStatus();
            // A null Author is taken to mean the item is unknown. Any non-null value, including an
            // empty one, counts as existing. obStatus is always success.
            return obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "Author") != null;
        }

        /// <summary>
        /// Returns the date/time of the last modified time for a file
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>A datetime structure containing the date/time of when the file was last modified</returns>
        public static System.DateTime GetLastModifiedTime(string strAlienBrainPath, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            // This call only writes every property to the console. Its result is not used.
            GetProperties("\\Workspace\\" + strAlienBrainPath);
            string strReturnVal = obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "SCIT_Gui");
            // DateTime.Parse throws when SCIT_Gui is missing or in a form the current culture
            // cannot read. That exception reaches the caller instead of going into obStatus.
            return System.DateTime.Parse(strReturnVal);
        }

        /// <summary>
        /// Returns whether the file pointed to by the alienbrain path passed is the same as the local file on disk or not.
        /// Compared using the SFSZ and CFSZ, which are the server file size and the client file size respectively,
        /// and then the SCRC and CCRC checksums
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>True if the client file is the same as the server file, false if it is not</returns>
        public static bool IsLocalFileLatestVersion(string strAlienBrainPath, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            GetProperties("\\Workspace\\" + strAlienBrainPath);
            string strServerFileSize = obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "SFSZ");
            string strClientFileSize = obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "CFSZ");
            // A different file size returns false straight away. If a size cannot be parsed, the
            // error is kept in obStatus and the checksums are still compared.
            try
            {
                long lServerFileSize = long.Parse(strServerFileSize);
                long lClientFileSize = long.Parse(strClientFileSize);
                if (lServerFileSize != lClientFileSize)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                obStatus = new rageStatus(e.Message);
            }

            
            string strServerChecksum = obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "SCRC");
            string strClientChecksum = obNxNNamespace.GetProperty("\\Workspace\\" + strAlienBrainPath, "CCRC");
            // The checksums are parsed as Int32. A value outside that range, or missing, lands in
            // the catch block.
            try
            {
                int iServerChecksum = int.Parse(strServerChecksum);
                int iClientChecksum = int.Parse(strClientChecksum);
                if (iServerChecksum != iClientChecksum)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                obStatus = new rageStatus(e.Message);
            }
            
            // True is returned whenever no comparison found a difference, including when a parse
            // failed. Callers need to check obStatus to tell these cases apart.
            return true;
        }

        /// <summary>
        /// Returns the names and types of all the assets in a folder
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>An arraylist of strings, each string being the entire AlienBrain path of the object</returns>
        public static ArrayList GetFileListForFolder(string strAlienBrainPath, out rageStatus obStatus)
        {
            ArrayList asFileList = new ArrayList();

            string strChild = obNxNNamespace.GetFirstChild("\\Workspace\\" + strAlienBrainPath);
            // An empty first child is treated as a bad path and returned with an error. A null
            // first child skips the loop, giving an empty list with success.
            if (strChild == "")
            {
                obStatus = new rageStatus("Invalid AlienBrain path given to rageNXN.GetFileListForFolder (" +strAlienBrainPath+ ") path should be of the form rage/art/test/");
                return asFileList;
            }

            while (strChild != null)
            {
                // Child names are appended directly to the folder path, so the caller's path must
                // end with '/', as in "rage/art/test/".
                string strFullChildPath = strAlienBrainPath + strChild;
	            string strType = obNxNNamespace.GetProperty("\\Workspace\\" + strFullChildPath, "WkspcItemType"); 
                // Items with no type, meaning a null or empty WkspcItemType, are left out, and so
                // are folders.
                if (strType != "Folder" && strType != "" && strType != null)
                {
                    asFileList.Add(strFullChildPath);
                }
                // Iteration continues from the previous child name and ends when GetNextChild
                // returns null.
                strChild = obNxNNamespace.GetNextChild("\\Workspace\\" + strAlienBrainPath, strChild);
	        }

            obStatus = new rageStatus();
            return asFileList;
        }

        /// <summary>
        /// Returns the names of all the folders in a folder
        /// </summary>
        /// <param name="strAlienBrainPath">The full AlienBrain path to the project</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        /// <returns>An arraylist of strings, each string being the entire AlienBrain path of the folders</returns>
        public static ArrayList GetFolderListForFolder(string strAlienBrainPath, out rageStatus obStatus)
        {
            ArrayList asFolderList = new ArrayList();

            string strChild = obNxNNamespace.GetFirstChild("\\Workspace\\" + strAlienBrainPath);
            if (strChild == "")
            {
                obStatus = new rageStatus("Invalid AlienBrain path given to rageNXN.GetFolderListForFolder (" + strAlienBrainPath + ") path should be of the form rage/art/test/");
                return asFolderList;
            }

            while (strChild != null)
            {
                string strFullChildPath = strAlienBrainPath + strChild;
                string strType = obNxNNamespace.GetProperty("\\Workspace\\" + strFullChildPath, "WkspcItemType");
                // Only items whose type is exactly "Folder" are kept. The full paths have no
                // trailing '/'.
                if (strType == "Folder")
                {
                    asFolderList.Add(strFullChildPath);
                }
                strChild = obNxNNamespace.GetNextChild("\\Workspace\\" + strAlienBrainPath, strChild);
            }

            obStatus = new rageStatus();
            return asFolderList;
        }

        /// <summary>
        /// Simply passes the path entered to the GetProperties command in the namespace and returns all the info on it
        /// </summary>
        /// <param name="strPath">The path you want to get all the information on that can be possibly on an asset</param>
        /// <returns></returns>
        public static bool GetProperties(string strPath)
        {
            Console.WriteLine("GetProperties(\"{0}\")", strPath);

            string[] astrNativeProperties;
            // These are the property names probed one by one. A name the item lacks returns null
            // and is skipped.
            astrNativeProperties = new string[] {
                    "Author",
                    "CCRC",
                    "CCRC_Gui",
                    "CCRT",
                    "CCRT_Gui",
                    "CFSZ",
                    "CFSZ_Gui",
                    "CheckInComment",
                    "CheckOutComment",
                    "CheckOutPath",
                    "ChildCount",
                    "CMOT",
                    "CMOT_Gui",
                    "Comment",
                    "Created At",
                    "Created By",
                    "DbLevel",
                    "DbPath",
                    "FileSize",
                    "FileSizeServer",
                    "FileSizeValue",
                    "Flags",
                    "FullDbPath",
                    "Handle",
                    "Keywords",
                    "Label_Comment",
                    "Label_Defined_On",
                    "Label_Defined_On_Parent",
                    "Label_Name",
                    "Label_Time",
                    "Label_User",
                    "LocalPath",
                    "Locked At",
                    "Locked By",
                    "Locked On",
                    "LowLevelLockComment",
                    "LowLevelLockedAt",
                    "LowLevelLockedBy",
                    "LowLevelLockedOn",
                    "Mime Path",
                    "Mime Type",
                    "Name",
                    "NamespacePath",
                    "NamespaceVersion",
                    "NamespaceVersionMajor",
                    "NamespaceVersionMinor",
                    "NamespaceVersionMinorRevision",
                    "NamespaceVersionRevision",
                    "NxNSignOff_AllChannels",
                    "NxNSignOff_AllStatuses",
                    "NxNSignOff_CanChangeStatusFrom",
                    "NxNSignOff_CanChangeStatusTo",
                    "NxNSignOff_ChangeStatusComment",
                    "NxNSignOff_Channel_",
                    "NxNSignOff_Channel_GUI",
                    "NxNSignOff_CheckOutStatus_",
                    "NxNSignOff_DeniedCommandsInStatus_",
                    "NxNSignOff_DeniedPropertiesInStatus_",
                    "NxNSignOff_ItemDueDate",
                    "NxNSignOff_ItemDueDate_GUI",
                    "NxNSignOff_ItemStatus",
                    "NxNSignOff_ItemStatus_GUI",
                    "NxNSignOff_ItemUser",
                    "NxNSignOff_ProcessStep",
                    "NxNSignOff_Section_GUI",
                    "NxNSignOff_StatusCounter_",
                    "ParentHandle",
                    "SCIT",
                    "SCIT_Gui",
                    "SCOT",
                    "SCOT_Gui",
                    "SCRC",
                    "SCRC_Gui",
                    "SCRT",
                    "SCRT_Gui",
                    "ServerName",
                    "ServerPath",
                    "SFSZ",
                    "SFSZ_Gui",
                    "ShortcutDestination",
                    "SIMT",
                    "SMOT",
                    "SMOT_Gui",
                    "UserFolder",
                    "UserHandle",
                    "UserMachine",
                    "UserName",
                    "UserSession",
                    "Version_FileSize",
                    "Version_FileTime",
                    "Version_IsAccessible",
                    "Version_IsOnline",
                    "Version_Num",
                    "Version_VCRT",
                    "VersionControl_Comment",
                    "VersionControl_Time",
                    "VersionControl_User",
                    "WCRT",
                    "WCRT_Gui",
                    "WFSZ",
                    "WFSZ_Gui",
                    "WkspcFlags",
                    "WkspcItemStatus",
                    "WkspcItemType",
                    "WkspcItemUser",
                    "WkspcItemVersionComment",
                    "WkspcObjectHandle",
                    "WkspcProjectCount",
                    "WkspcProjectHandle",
                    "WkspcProjectLogon",
                    "WkspcProjectName",
                    "WkspcProjectServer",
                    "WMOT",
                    "WMOT_Gui",
                    "WorkingPath"
                 };



            // Only non-null properties are printed and counted. The method always returns true,
            // whatever was found.
            int iProperties = 0;
            foreach (string strProp in astrNativeProperties)
            {
                string val = obNxNNamespace.GetProperty(strPath, strProp);
                if (val != null)
                {
                    Console.WriteLine("{0} = \"{1}\"", strProp, val);
                    iProperties++;
                } 
            }

            Console.WriteLine("{0} Successful properties", iProperties);

            return true;
        }

        /// <summary>
        /// Fills in a rageNXNLabel structure passed by ref
        /// </summary>
        /// <param name="strPath">The full AlienBrain path to either the asset or folder you want to find the labels on</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void GetLabels(string strPath, out rageNXNLabel[] aobLabels, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            // The path is brought to the "/Workspace/.../" form with a trailing '/'. This lets
            // child names be appended directly and lets a file path be used to build its History
            // path.
            strPath = strPath.Replace("\\", "/");
            if (!strPath.StartsWith("/Workspace/"))
            {
                strPath = "/Workspace/" + strPath;
            }
            if (!strPath.EndsWith("/"))
            {
                strPath += "/";
            }
            string strType = obNxNNamespace.GetProperty(strPath, "WkspcItemType");
            switch (strType)
            {
                // A share returns an empty array and never looks for a History folder.
                case "Share": // We can't get History folder on a share
                    aobLabels = new rageNXNLabel[0];
                    break;
                // Direct files are searched before subfolders. The result is the labels of the
                // first file that has any, not a merge across the folder.
                case "Folder": // Folder, recursively look for labels
                    string strChild = obNxNNamespace.GetFirstChild(strPath);
                    while (strChild != null)
                    {
                        string strFullChildPath = strPath+strChild;
                        string strChildType = obNxNNamespace.GetProperty(strFullChildPath, "WkspcItemType"); 
                        if (strChildType != "Folder" && strChildType != "" && strChildType!=null)
                        {
                            // This recursive call overwrites aobLabels and obStatus on every file
                            // tried. Only the call that returns here decides the result.
                            GetLabels(strFullChildPath, out aobLabels, out obStatus);
                            if (aobLabels.Length > 0)
                            {
                                return;
                            }
                        }
                        strChild = obNxNNamespace.GetNextChild(strPath, strChild);
                    }

                    // Didn't find any labels, iterate recursively
                    strChild = obNxNNamespace.GetFirstChild(strPath);
                    while (strChild != null)
                    {
                        string strFullChildPath = strPath+strChild;
                        string strChildType = obNxNNamespace.GetProperty(strFullChildPath, "WkspcItemType"); 
                        if (strChildType == "Folder")
                        {
                            // Subfolders are searched depth-first in child order. A trailing '/'
                            // is added so that the nested call treats the path as a folder path.
                            GetLabels(strFullChildPath+"/", out aobLabels, out obStatus);
                            if (aobLabels.Length > 0)
                            {
                                return;
                            }
                        }
                        strChild = obNxNNamespace.GetNextChild(strPath, strChild);
                    }

                    // Failed to find any labels ANYWHERE, just return that there's no labels
                    aobLabels = new rageNXNLabel[0];
                    return;
                // Any type other than Share or Folder, including null, is read as a file's
                // History.
                default: // File
                    GetLabelsFromFile(strPath, out aobLabels, out obStatus);
                    break;
            }
        }

        /// <summary>
        /// Gets the labels from a file specified and fills in a rageNXNLabel structure passed by reference
        /// </summary>
        /// <param name="strPath">The full AlienBrain path to the asset you want to find the labels on</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        private static void GetLabelsFromFile(string strPath, out rageNXNLabel[] aobLabels, out rageStatus obStatus)
        {
            // The History children are walked twice: first to count the labelled versions, then to
            // fill an array of exactly that size. Both passes must use the same filter, or the
            // second pass would index past the end.
            obStatus = new rageStatus();
            string strHistory = strPath + "/History";

            string strChild = obNxNNamespace.GetFirstChild(strHistory);
            int iCurrLabel = 0;
            // Both null and empty end the walk, so an item without History gives an empty array.
            while (strChild != null && strChild!="")
            {
                string strFullChildPath = strHistory + @"\" + strChild;
                string strLabelName = obNxNNamespace.GetProperty(strFullChildPath, "Label_Name");
                // Versions without a Label_Name are skipped in both passes.
                if (strLabelName != "" && strLabelName!=null)
                {
                    iCurrLabel++;
                }
                strChild = obNxNNamespace.GetNextChild(strHistory, strChild);
            }

            aobLabels = new rageNXNLabel[iCurrLabel];

            strChild = obNxNNamespace.GetFirstChild(strHistory);
            iCurrLabel = 0;
            while (strChild != null && strChild != "")
            {
                string strFullChildPath = strHistory + @"\" + strChild;
                string strLabelName = obNxNNamespace.GetProperty(strFullChildPath, "Label_Name");
                if (strLabelName != "" && strLabelName != null)
                {
                    string strLabelDate = obNxNNamespace.GetProperty(strFullChildPath, "Label_Time");
                    string strLabelUser = obNxNNamespace.GetProperty(strFullChildPath, "Label_User");
                    string strLabelComment = obNxNNamespace.GetProperty(strFullChildPath, "Label_Comment");
                    
                    // Labels are stored in History child order.
                    aobLabels[iCurrLabel] = new rageNXNLabel(strLabelName, strLabelDate, strLabelUser, strLabelComment);
                    iCurrLabel++;
                }
                strChild = obNxNNamespace.GetNextChild(strHistory, strChild);
            }
        }

        /// <summary>
        /// It performs a VC_GetVersion to the specific destination, with the given label
        /// </summary>
        /// <param name="strPath">The full AlienBrain path to the project</param>
        /// <param name="strDestinationPath">The destination path that you want to put the assets into eg. C:\alienbrainWS\data\Models\CurrentTest </param>
        /// <param name="strLabel">The label on the file you want to retrieve.  It's not the POSITION, so as long as it contains the strLabel string then it will match</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void GetVersion(string strPath, string strDestinationPath, string strLabel, out rageStatus obStatus)
        {
            NxNXMLParameter obNxNXMLParameter = new NxNXMLParameterClass();
            obNxNXMLParameter.Reset();

            string strCommandName = "VC_GetVersion";
            obNxNXMLParameter.Command = @"VC_GetVersion";
            obNxNXMLParameter.set_ParamIn("Label", strLabel);
            obNxNXMLParameter.set_ParamIn("Structural", "1");
            obNxNXMLParameter.set_ParamIn("ShowDialog", "0");
            obNxNXMLParameter.set_ParamIn("ShowMainDialog", "0");
            // A trailing '/' is always added, so the destination is always handled as a folder.
            obNxNXMLParameter.set_ParamIn("DestinationPath", strDestinationPath+"/");
            // All three overwrite policies are set to always, so files already in the destination
            // are replaced.
            obNxNXMLParameter.set_ParamIn("OverwritePolicy", "VC_Overwrite_Always");
            obNxNXMLParameter.set_ParamIn("OverwritePolicyWriteable", "VC_Overwrite_Always");
            obNxNXMLParameter.set_ParamIn("OverwritePolicyReadOnlyChanged", "VC_Overwrite_Always");
            // These two server responses are answered without showing a dialog, so a missing
            // version or a failed get does not wait for user input.
            obNxNXMLParameter.HideResponseDialog("VC_GetVersion_NoVersion", 3);
            obNxNXMLParameter.HideResponseDialog("VC_GetVersion_Failed", 3);
            

            obNxNXMLParameter.VerboseLevel = 4;
            obNxNXMLParameter.XML = obNxNNamespace.RunCommand(strPath, strCommandName,
                obNxNXMLParameter.XML, 1);
            if (obNxNXMLParameter.WasSuccessful == 0)
            {
                // Only the label, the source and the destination are reported. The reply XML is
                // not included.
                obStatus = new rageStatus("Error unable to grab label " + strLabel + " of " + strPath + " to " + strDestinationPath);
                return;
            }

            obStatus = new rageStatus();
        }

        /// <summary>
        /// It cleans out all the files in the specified folder in the local working location
        /// </summary>
        /// <param name="strDestinationPath">The location to clean</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        private static void SynchroniseWithVersion_PreClean(string strPath, string strDestinationPath, string strLabel, out rageStatus obStatus)
        {
            // The lists are replaced by the out values from GetOpenHandles.
            ArrayList obProcessIDs = new ArrayList();
            ArrayList astrNames = new ArrayList();
            ArrayList obHandles = new ArrayList();
            rageFileUtilities.GetOpenHandles(strDestinationPath, out obProcessIDs, out astrNames, out obHandles, out obStatus);

            if (!obStatus.Success())
            {
                return;
            }

            // The three lists from GetOpenHandles line up by index. Removing the same index from
            // all three keeps each process id, name and handle together.
            for (int i = 0; i < obProcessIDs.Count; i++)
            {
                if (Directory.Exists(obHandles[i] as string))
                {
                    System.Console.WriteLine(obHandles[i] + " is held, but it is a folder so I don't care");
                    obProcessIDs.RemoveAt(i);
                    astrNames.RemoveAt(i);
                    obHandles.RemoveAt(i);
                    // RemoveAt shifts the later entries down by one, so the index steps back to
                    // look at the item that moved into this slot. Without it, the next entry would
                    // be skipped.
                    i--;
                }
            }
            
            // Only handles on files remain at this point. A single held file stops the whole sync
            // before any deletion, and the message lists every holder.
            if (obProcessIDs.Count > 0)
            {
                string strWriteAssertFiles = "Unable to delete " + strDestinationPath + " because the following processes are holding onto it:";
                for (int i = 0; i < obProcessIDs.Count; i++)
                {
                    strWriteAssertFiles += "\nError : " + astrNames[i] + " (pid:" + obProcessIDs[i] + ") is holding onto " + obHandles[i];
                }
                obStatus = new rageStatus(strWriteAssertFiles);
                return;
            }

            // This is reached only when no file under the destination is held. Its status becomes
            // the result of the pre-clean.
            rageFileUtilities.DeleteFilesFromLocalFolder(strDestinationPath, "*", out obStatus);
        }

        /// <summary>
        /// A generic syncronize call.  A wrapper around rageNXN.GetLatest and rageNXN.GetVersion that does a file version agnostic sync
        /// </summary>
        /// <param name="strPath">The full AlienBrain path to the project</param>
        /// <param name="strDestinationPath">The destination path that you want to put the assets into eg. C:\alienbrainWS\data\Models\CurrentTest</param>
        /// <param name="strLabel">The label on the file you want to retrieve.  It's not the POSITION, so as long as it contains the strLabel string then it will match</param>
        /// <param name="obStatus">rageStatus object indicating success or failure</param>
        public static void SynchroniseWithVersion(string strPath, string strDestinationPath, string strLabel, out rageStatus obStatus)
        {
            rageTimer.AddTimer("SynchroniseWithVersion_PreClean");
            // The pre-clean runs first and deletes the destination's files before anything is
            // fetched. If the fetch then fails, the folder is left empty rather than holding its
            // old contents.
            SynchroniseWithVersion_PreClean(strPath, strDestinationPath, strLabel, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // The comparison is exact and case-sensitive, so only the literal "Latest" takes the
            // GetLatest path. Any other text, including "latest", is passed to VC_GetVersion as a
            // label.
            if (strLabel == "Latest")
            {   // The standard p4 grabbing latest - only grabs latest versions, that's why there's a special case for it since it may be a bit quicker
                rageTimer.AddTimer("Getting Version");
                // This uses the overload that shows the busy dialog. It also points the working
                // path at the destination for the get and then restores the old one.
                GetLatest(strPath, strDestinationPath, out obStatus);
                if (!obStatus.Success())
                {
                    return;
                }
            }
            else
            {
                rageTimer.AddTimer("Getting Version");
                // If this fails, obStatus already holds the GetVersion error and is returned to
                // the caller as is.
                GetVersion(strPath, strDestinationPath, strLabel, out obStatus);
                if (!obStatus.Success())
                {
                    
                }
            }
        }

        /// <summary>
        /// NxNNamespaceHelperClass object for all of the namespace commands.  This is a means of collecting extra info on a project
        /// that NxN_ library doesn't ordinarily provide
        /// </summary>
        private static NxNNamespaceHelper obNxNNamespace = new NxNNamespaceHelperClass();
        /// <summary>
        /// This holds one entry per project logged on through this class. It is shared by all
        /// callers in the process and is used only to skip repeated logons.
        /// </summary>
        private static List<rageAlienBrainSourceControlProvider> sm_currentProviders = new List<rageAlienBrainSourceControlProvider>();
    }
}
