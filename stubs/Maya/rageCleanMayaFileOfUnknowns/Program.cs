// Stand-in for the rage tool rageCleanMayaFileOfUnknowns.exe, as rageMayaBatch runs it:
// rageCleanMayaFileOfUnknowns "scene.mb". The scenes of the Maya stand-ins are Maya ASCII
// statements, whatever their extension: the tool removes each "createNode unknown..." statement
// with the indented lines that follow it, and writes the scene back in place. A missing scene is
// an error line and exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace MayaStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: rageCleanMayaFileOfUnknowns scene.mb");
                return 1;
            }
            string strScene = args[0];
            if (!File.Exists(strScene))
            {
                Console.Error.WriteLine("Error: " + strScene + " does not exist.");
                return 1;
            }

            Console.WriteLine("Cleaning " + strScene + " of unknown nodes");
            List<string> astrKept = new List<string>();
            bool bInUnknownNode = false;
            int iRemoved = 0;
            foreach (string strLine in File.ReadAllLines(strScene))
            {
                Match obUnknown = Regex.Match(strLine, "^createNode unknown\\w* .*-n \"([^\"]*)\"");
                if (obUnknown.Success)
                {
                    Console.WriteLine("Removed unknown node \"" + obUnknown.Groups[1].Value + "\"");
                    bInUnknownNode = true;
                    iRemoved++;
                }
                else if (!bInUnknownNode || strLine.Length == 0 || !char.IsWhiteSpace(strLine[0]))
                {
                    bInUnknownNode = false;
                    astrKept.Add(strLine);
                }
            }
            File.SetAttributes(strScene, FileAttributes.Normal);
            File.WriteAllLines(strScene, astrKept.ToArray());
            Console.WriteLine("Cleaned " + strScene + ": " + iRemoved + " unknown node(s) removed");
            return 0;
        }
    }
}
