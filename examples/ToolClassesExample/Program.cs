/*
 * Chooses a mode from the first argument. It returns 0 on success, 1 when the command or the
 * Perforce sync fails, and 2 with usage text otherwise. Argument counts are tested before args[0]
 * is read, so an empty argument list falls through to the usage text instead of throwing.
 */
using System;
using System.Collections.Generic;
using rageUsefulCSharpToolClasses;

namespace ToolClassesExample
{
    /// <summary>
    /// Example of rageUsefulCSharpToolClasses:
    ///   sync SOURCE DEST   mirrors SOURCE into DEST and compares the two folders
    ///   run COMMAND [ARGS] runs a command and prints its log and exit code
    ///   p4 DEPOT_FOLDER    syncs a Perforce folder to the latest revisions and compares it with
    ///                      the workspace's copy
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "sync")
            {
                rageFileUtilities.SyncFolder(args[1], args[2], true);
                List<string> onlyInSource, onlyInDest, newerInSource, newerInDest, same;
                // Compared after the sync, so the lists show what still differs between the two
                // folders.
                rageFileUtilities.CompareFolders(args[1], args[2], out onlyInSource, out onlyInDest, out newerInSource, out newerInDest, out same);
                Console.WriteLine("Same in both: " + string.Join(", ", same.ToArray()));
                // The sum of the four difference lists; for example, 2 only in source, 1 only in
                // destination and 3 newer in source gives 6.
                Console.WriteLine("Differing: " + (onlyInSource.Count + onlyInDest.Count + newerInSource.Count + newerInDest.Count));
                Console.WriteLine("Size of " + args[2] + ": " + rageFileUtilities.GetFolderSizeInBytes(args[2]) + " bytes");
                return 0;
            }
            if (args.Length >= 2 && args[0] == "run")
            {
                rageStatus obStatus;
                // Everything after the command name is rejoined with spaces as its arguments, so
                // run git status -s passes "status -s"; with no extra arguments the count is 0 and
                // the string is empty.
                rageExecuteCommand obCommand = new rageExecuteCommand(args[1], string.Join(" ", args, 2, args.Length - 2), out obStatus);
                foreach (string strLine in obCommand.GetLogAsArray())
                {
                    Console.WriteLine("log: " + strLine);
                }
                Console.WriteLine("exit code " + obCommand.GetExitCode() + (obStatus.Success() ? ", success" : ", failed"));
                // The exit code of this program follows the command's status, not its exit code.
                return obStatus.Success() ? 0 : 1;
            }
            if (args.Length >= 2 && args[0] == "p4")
            {
                rageStatus obStatus;
                ragePerforce.SyncFolder(args[1], out obStatus);
                // The have changelist, local path and comparison are queried only after a
                // successful sync.
                if (!obStatus.Success())
                {
                    Console.WriteLine(obStatus.ErrorString);
                    return 1;
                }
                Console.WriteLine("Have changelist " + ragePerforce.GetHaveChangesetOfPerforceFolder(args[1], out obStatus) + " in " + ragePerforce.GetLocalPathFromPerforcePath(args[1], out obStatus));
                List<string> onlyLocal, onlyInPerforce, newerLocal, newerInPerforce, same;
                // Compares the Perforce folder with the workspace copy; only the same and
                // only-local lists are printed.
                ragePerforce.CompareFolders(args[1], out onlyLocal, out onlyInPerforce, out newerLocal, out newerInPerforce, out same);
                Console.WriteLine("Same: " + string.Join(", ", same.ToArray()) + "; only local: " + string.Join(", ", onlyLocal.ToArray()));
                return 0;
            }
            Console.WriteLine("Usage: ToolClassesExample sync SOURCE DEST | run COMMAND [ARGS] | p4 DEPOT_FOLDER");
            return 2;
        }
    }
}
