using System;
using System.Collections.Generic;
using rageUsefulCSharpToolClasses;

namespace ToolClassesExample
{
    /// <summary>
    /// Example of rageUsefulCSharpToolClasses:
    ///   sync SOURCE DEST   mirrors SOURCE into DEST and compares the two folders
    ///   run COMMAND [ARGS] runs a command and prints its log and exit code
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "sync")
            {
                rageFileUtilities.SyncFolder(args[1], args[2], true);
                List<string> onlyInSource, onlyInDest, newerInSource, newerInDest, same;
                rageFileUtilities.CompareFolders(args[1], args[2], out onlyInSource, out onlyInDest, out newerInSource, out newerInDest, out same);
                Console.WriteLine("Same in both: " + string.Join(", ", same.ToArray()));
                Console.WriteLine("Differing: " + (onlyInSource.Count + onlyInDest.Count + newerInSource.Count + newerInDest.Count));
                Console.WriteLine("Size of " + args[2] + ": " + rageFileUtilities.GetFolderSizeInBytes(args[2]) + " bytes");
                return 0;
            }
            if (args.Length >= 2 && args[0] == "run")
            {
                rageStatus obStatus;
                rageExecuteCommand obCommand = new rageExecuteCommand(args[1], string.Join(" ", args, 2, args.Length - 2), out obStatus);
                foreach (string strLine in obCommand.GetLogAsArray())
                {
                    Console.WriteLine("log: " + strLine);
                }
                Console.WriteLine("exit code " + obCommand.GetExitCode() + (obStatus.Success() ? ", success" : ", failed"));
                return obStatus.Success() ? 0 : 1;
            }
            Console.WriteLine("Usage: ToolClassesExample sync SOURCE DEST | run COMMAND [ARGS]");
            return 2;
        }
    }
}
