/*
 * Describes one job for a shared farm folder: the commands to run, plus environment variables to
 * set and folder pairs to sync around them. SendToFarm gives the job an identifier and writes it
 * as a one-row DataTable, schema and data, into the farm's Pending folder, where
 * rageRemoteExecuteCommandFarm workers pick it up. GetStatus later looks for that identifier in
 * Pending, Processing and Complete. Once the job is complete, it reads the stored job back so
 * ExecuteCommands holds the run's results. GetStatus depends on the identifier set by SendToFarm,
 * so it must be called after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Xml.Serialization;

namespace rageUsefulCSharpToolClasses
{
    public class rageRemoteExecuteCommand
    {
        /// <summary>
        /// Encoded as the first character of the unique identifier through CommandPriorityAsInt.
        /// </summary>
        public enum Priority
        {
            Highest,
            Default,
            Lowest
        }
        public enum Status
        {
            Pending,
            Processing,
            Complete,
            Unknown
        }

        /// <summary>
        /// Name/value pair that the farm worker sets in its own process before running the
        /// commands. The value may contain %VAR% references, which are expanded at that point.
        /// </summary>
        public class EnvironmentVariable
        {
            public string          Name
            {
                get {return m_strName;}
                set {m_strName=value;}
            }
            public string          Value
            {
                get {return m_strValue;}
                set {m_strValue=value;}
            }
            public EnvironmentVariable(string strName, string strValue)
            {
                Name    = strName;
                Value   = strValue;
            }
            public EnvironmentVariable()
            {
                Name    = "";
                Value   = "";
            }
            private string         m_strName    = "";
            private string         m_strValue   = "";
        };

        /// <summary>
        /// Pair of folders that the farm worker syncs before and after it runs the commands.
        /// </summary>
        public class SyncFolder
        {
            public string Source
            {
                get {return m_strSource;}
                set {m_strSource = value;}
            }
            public string Destination
            {
                get {return m_strDest;}
                set {m_strDest = value;}
            }
            public SyncFolder(string strSourceFolder, string strDestinationFolder)
            {
                m_strSource = strSourceFolder;
                m_strDest   = strDestinationFolder;
            }

            public SyncFolder()
            {
                m_strSource = "";
                m_strDest   = "";
            }

            /// <summary>
            /// Called by the worker before the commands run, copying source into destination.
            /// </summary>
            public void ForwardSync()
            {
                Console.WriteLine("Syncing " + m_strSource + " to " + m_strDest);
                rageFileUtilities.SyncFolderAdvanced(m_strSource, m_strDest, true, true, true);
            }
            /// <summary>
            /// Called after the commands run to copy results from destination back to source. It
            /// passes different flags to SyncFolderAdvanced than ForwardSync does.
            /// </summary>
            public void BackwardsSync()
            {
                Console.WriteLine("Syncing " + m_strDest + " to " + m_strSource);
                rageFileUtilities.SyncFolderAdvanced(m_strDest, m_strSource, false, true, false);
            }

            private string m_strSource;
            private string m_strDest;
        };

        public List<rageExecuteCommand> ExecuteCommands
        {
            get {return m_aobExecuteCommands;}
            set {m_aobExecuteCommands = value;}
        }

        public void AddExecuteCommand(rageExecuteCommand obCommand)
        {
            m_aobExecuteCommands.Add(obCommand);
        }

        public List<EnvironmentVariable> EnvironmentVariables
        {
            get {return m_aobEnvironmentVariables;}
            set {m_aobEnvironmentVariables = value;}
        }

        public List<SyncFolder> SyncFolders
        {
            get {return m_aobSyncFolders;}
            set {m_aobSyncFolders = value;}
        }

        public void AddEnvironmentVariable(EnvironmentVariable obEnvVar)
        {
            m_aobEnvironmentVariables.Add(obEnvVar);
        }
        public void AddSyncFolder(SyncFolder obSyncFolder)
        {
            m_aobSyncFolders.Add(obSyncFolder);
        }

        /// <summary>
        /// Empty until SendToFarm assigns it. GetStatus builds its file names from this value.
        /// </summary>
        public string UniqueIdentifier
        {
            get {return m_strUniqueIdentifier;}
        }

        public Priority CommandPriority
        {
            get {return m_ePriority;}
            set {m_ePriority = value;}
        }

        /// <summary>
        /// Highest maps to 0, Default to 1 and Lowest to 2. Any other value cast into the enum
        /// counts as 1.
        /// </summary>
        public int CommandPriorityAsInt
        {
            get
            {
                switch (m_ePriority)
                {
                    case Priority.Highest:      return 0;
                    case Priority.Default:      return 1;
                    case Priority.Lowest:       return 2;
                    default:                    return 1;
                }
            }
        }

        /// <summary>
        /// Status depends on which farm folder holds the file named after UniqueIdentifier, checked
        /// in the order Pending, Processing, Complete. If none holds it, the result is Unknown.
        /// </summary>
        public Status GetStatus(rageRemoteExecuteCommandFarm obFarm)
        {
            if (File.Exists(obFarm.FarmLocation + "Pending/" + UniqueIdentifier + ".xml"))
            {
                return Status.Pending;
            }
            if (File.Exists(obFarm.FarmLocation + "Processing/" + UniqueIdentifier + ".xml"))
            {
                return Status.Processing;
            }
            // Completion is detected by the schema file, which the worker moves into Complete only
            // after the data file.
            if (File.Exists(obFarm.FarmLocation + "Complete/" + UniqueIdentifier + ".xmlschema"))
            {
                DataTable obRedvashDatatable = new DataTable("TableOfRemoteExecuteCommands");
                try
                {
                    obRedvashDatatable.ReadXmlSchema(obFarm.FarmLocation + "Complete/" + UniqueIdentifier + ".xmlschema");
                    obRedvashDatatable.ReadXml(      obFarm.FarmLocation + "Complete/" + UniqueIdentifier + ".xml");
                }
                catch (Exception ex)
                {
                    // A read failure is logged with its whole inner-exception chain and reported
                    // as Processing rather than Complete.
                    Console.WriteLine("The following exception occurred when trying to get the status of remote process \"" + UniqueIdentifier + "\" : " + ex.ToString());
                    while (ex.InnerException != null)
                    {
                        Console.WriteLine("--------------------------------");
                        Console.WriteLine("The following InnerException reported: " + ex.InnerException.ToString());
                        ex = ex.InnerException;
                    }
                    return Status.Processing;
                }

                // Each row holds one stored job, and SendToFarm writes exactly one row. The
                // command list therefore becomes that job's list, as the worker wrote it back
                // after running.
                foreach (DataRow obCommands in obRedvashDatatable.Rows)
                {
                    rageRemoteExecuteCommand obCommand = obCommands["ColumnOne"] as rageRemoteExecuteCommand;
                    m_aobExecuteCommands = obCommand.ExecuteCommands;
                }
                return Status.Complete;
            }
            return Status.Unknown;
        }

        public void SendToFarm(rageRemoteExecuteCommandFarm obFarm, out rageStatus obStatus)
        {
            // The identifier is the priority digit, a time-based name, the computer, the user, a
            // per-process send counter and a random number, joined with underscores. The farm's
            // machine/user lookup matches on the computer_user part.
            m_strUniqueIdentifier = CommandPriorityAsInt.ToString() + rageFileUtilities.GenerateTimeBasedFilename() + "_" + Environment.GetEnvironmentVariable("COMPUTERNAME") + "_" + Environment.GetEnvironmentVariable("USERNAME") + "_" + m_siMagicNumber + "_" + rageRemoteExecuteCommandFarm.RandomNumberGenerator.Next();

            // FarmLocation already ends with '/', so plain folder names can be appended.
            Directory.CreateDirectory(obFarm.FarmLocation + "Pending");
            Directory.CreateDirectory(obFarm.FarmLocation + "Processing");
            Directory.CreateDirectory(obFarm.FarmLocation + "Complete");
            // The job is stored as the single value of a one-column DataTable. The table's schema
            // and data are written side by side into Pending under the identifier.
            DataTable obRemoteExecCommandDataTable = new DataTable("TableOfRemoteExecuteCommands");
            obRemoteExecCommandDataTable.Columns.Add(new DataColumn("ColumnOne", typeof(rageRemoteExecuteCommand)));
            DataRow obThisExecCommand = obRemoteExecCommandDataTable.NewRow();
            obThisExecCommand["ColumnOne"] = this;
            obRemoteExecCommandDataTable.Rows.Add(obThisExecCommand);

            obRemoteExecCommandDataTable.WriteXmlSchema(obFarm.FarmLocation + "Pending/" + m_strUniqueIdentifier + ".xmlschema");
            obRemoteExecCommandDataTable.WriteXml(              obFarm.FarmLocation + "Pending/" + m_strUniqueIdentifier + ".xml");
            // Static counter, so consecutive sends from one process get different identifiers even
            // when the time-based part repeats.
            m_siMagicNumber ++;
            
            // Always a fresh rageStatus. Write failures surface as exceptions rather than through
            // obStatus.
            obStatus = new rageStatus();
        }

        private List<rageExecuteCommand>    m_aobExecuteCommands     = new List<rageExecuteCommand>();
        private List<EnvironmentVariable>   m_aobEnvironmentVariables = new List<EnvironmentVariable>();
        private List<SyncFolder>            m_aobSyncFolders         = new List<SyncFolder>();
        private string                      m_strUniqueIdentifier    = "";
        private Priority                    m_ePriority              = Priority.Default;
        private static int                  m_siMagicNumber;
    }
}
