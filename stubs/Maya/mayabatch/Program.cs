// Stand-in for Maya's mayabatch, as rageMayaBatch runs it: mayabatch -batch -command "MEL". It
// runs the MEL statements rageMayaBatch sends, one after another, on a scene held as Maya ASCII
// statements whatever its extension:
//   file [-f|-force] -open "scene"      opens the scene
//   file -rename "name"                 names the open scene, for the next save
//   file -save [-type "mayaAscii"]      saves it under its name, as Maya ASCII with the type
//   rageBatchExport "scene" "folder"    exports the scene's nodes to folder/<scene>/entity.type
//                                       (an empty folder is the scene's own)
//   ragePackageUpMayaFile("folder")     copies the open scene into the folder
// Each says on stdout what it did. A missing scene, a save or package with no scene open, or an
// unknown procedure prints an "Error:" line and stops the command, as Maya does; the exit code
// stays 0, so callers read the log for errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MayaStandIn
{
    public class Program
    {
        private string m_strScene;
        private string m_strName;

        public static int Main(string[] args)
        {
            int iCommand = Array.IndexOf(args, "-command");
            if (iCommand < 0 || iCommand + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: mayabatch -batch -command \"MEL\"");
                return 1;
            }
            Program obMaya = new Program();
            try
            {
                foreach (List<string> astrStatement in Parse(args[iCommand + 1]))
                {
                    obMaya.Run(astrStatement);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: line 1: " + e.Message);
            }
            return 0;
        }

        private void Run(List<string> astrWords)
        {
            switch (astrWords[0])
            {
                case "file":
                    if (astrWords.Contains("-open"))
                    {
                        Open(astrWords[astrWords.IndexOf("-open") + 1]);
                    }
                    else if (astrWords.Contains("-rename"))
                    {
                        Scene();
                        m_strName = astrWords[astrWords.IndexOf("-rename") + 1];
                        Console.WriteLine("Renamed " + m_strScene + " to " + m_strName);
                    }
                    else if (astrWords.Contains("-save"))
                    {
                        string strTarget = m_strName ?? Scene();
                        string strText = File.ReadAllText(Scene());
                        int iType = astrWords.IndexOf("-type");
                        if (iType >= 0 && astrWords[iType + 1] == "mayaAscii")
                        {
                            strText = "//Maya ASCII scene\n//Name: " + Path.GetFileName(strTarget) + "\n" + strText;
                        }
                        File.WriteAllText(strTarget, strText);
                        Console.WriteLine("Saved " + strTarget);
                    }
                    break;
                case "rageBatchExport":
                    Open(astrWords[1]);
                    string strFolder = (astrWords.Count > 2 && astrWords[2] != "") ? astrWords[2] : Path.GetDirectoryName(m_strScene);
                    string strEntity = Path.Combine(Path.Combine(strFolder, Path.GetFileNameWithoutExtension(m_strScene)), "entity.type");
                    Directory.CreateDirectory(Path.GetDirectoryName(strEntity));
                    StringBuilder obNodes = new StringBuilder();
                    foreach (string strLine in File.ReadAllLines(m_strScene))
                    {
                        if (strLine.StartsWith("createNode ")) obNodes.AppendLine(strLine.Substring(11).TrimEnd(';'));
                    }
                    File.WriteAllText(strEntity, obNodes.ToString());
                    Console.WriteLine("Exported " + m_strScene + " to " + strEntity);
                    break;
                case "ragePackageUpMayaFile":
                    Directory.CreateDirectory(astrWords[1]);
                    File.Copy(Scene(), Path.Combine(astrWords[1], Path.GetFileName(m_strScene)), true);
                    Console.WriteLine("Packaged " + m_strScene + " into " + astrWords[1]);
                    break;
                default:
                    throw new Exception("Cannot find procedure \"" + astrWords[0] + "\".");
            }
        }

        private void Open(string strScene)
        {
            if (!File.Exists(strScene))
            {
                throw new Exception("File not found: \"" + strScene + "\".");
            }
            m_strScene = strScene;
            m_strName = null;
            Console.WriteLine("Opened " + strScene);
        }

        private string Scene()
        {
            if (m_strScene == null)
            {
                throw new Exception("No scene is open.");
            }
            return m_strScene;
        }

        /// <summary>
        /// Splits MEL into statements at ";" and each statement into words: quoted strings (with
        /// "\" escapes) and bare words, "(", ")" and "," only separating.
        /// </summary>
        private static List<List<string>> Parse(string strMel)
        {
            List<List<string>> aastrStatements = new List<List<string>>();
            List<string> astrWords = new List<string>();
            StringBuilder obWord = null;
            for (int i = 0; i <= strMel.Length; i++)
            {
                char c = (i < strMel.Length) ? strMel[i] : ';';
                if (c == '"')
                {
                    obWord = new StringBuilder();
                    for (i++; i < strMel.Length && strMel[i] != '"'; i++)
                    {
                        if (strMel[i] == '\\' && i + 1 < strMel.Length) i++;
                        obWord.Append(strMel[i]);
                    }
                    astrWords.Add(obWord.ToString());
                    obWord = null;
                    continue;
                }
                if (char.IsWhiteSpace(c) || c == '(' || c == ')' || c == ',' || c == ';')
                {
                    if (obWord != null) astrWords.Add(obWord.ToString());
                    obWord = null;
                    if (c == ';' && astrWords.Count > 0)
                    {
                        aastrStatements.Add(astrWords);
                        astrWords = new List<string>();
                    }
                    continue;
                }
                if (obWord == null) obWord = new StringBuilder();
                obWord.Append(c);
            }
            return aastrStatements;
        }
    }
}
