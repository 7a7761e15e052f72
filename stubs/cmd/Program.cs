// Stand-in for the Windows command interpreter cmd, for "cmd /c file.bat [args]" and
// "cmd /c command": runs the batch files the project writes, one command a line, with echo on
// until "@echo off" (each echoed line is a blank line and "folder>command", as cmd shows it),
// "@" before a line, "echo text", "rem", "CALL other.bat", pipes ("type "file" | command"), "^"
// escapes and "%%". The exit code is the last command's; an unknown program gives 9009.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace CmdStandIn
{
    public class Program
    {
        private bool m_bEcho = true;
        private int m_iExitCode;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || args[0].ToLower() != "/c")
            {
                Console.Error.WriteLine("Only \"cmd /c command\" is answered here.");
                return 1;
            }
            Program obCmd = new Program();
            string strLine = string.Join(" ", args, 1, args.Length - 1);
            string strFirst = args[1];
            if (strFirst.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) || strFirst.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase))
            {
                obCmd.RunBatch(strFirst);
            }
            else
            {
                obCmd.RunLine(strLine);
            }
            return obCmd.m_iExitCode;
        }

        private void RunBatch(string strFile)
        {
            foreach (string strRawLine in File.ReadAllLines(strFile.Replace('\\', '/')))
            {
                string strLine = strRawLine.Trim();
                bool bQuiet = strLine.StartsWith("@");
                strLine = strLine.TrimStart('@').Trim();
                if (strLine.Length == 0) continue;
                if (m_bEcho && !bQuiet)
                {
                    Console.WriteLine();
                    Console.WriteLine(Directory.GetCurrentDirectory() + ">" + strLine);
                }
                string strLower = strLine.ToLower();
                if (strLower == "echo off" || strLower == "echo on")
                {
                    m_bEcho = strLower == "echo on";
                }
                else if (strLower.StartsWith("echo ") || strLower == "echo.")
                {
                    Console.WriteLine(strLine.Substring(5));
                }
                else if (strLower == "rem" || strLower.StartsWith("rem "))
                {
                }
                else if (strLower.StartsWith("call "))
                {
                    RunBatch(Unquote(SplitFirst(strLine.Substring(5).Trim())[0]));
                }
                else
                {
                    RunLine(strLine);
                }
            }
        }

        /// <summary>
        /// Runs one command line: its stages joined by "|" outside quotes, each stage's output the
        /// next one's input, the last one writing to this program's output.
        /// </summary>
        private void RunLine(string strLine)
        {
            List<string> astrStages = new List<string>();
            StringBuilder obStage = new StringBuilder();
            bool bInQuotes = false;
            for (int i = 0; i < strLine.Length; i++)
            {
                char c = strLine[i];
                if (c == '"') bInQuotes = !bInQuotes;
                if (!bInQuotes && c == '^' && i + 1 < strLine.Length)
                {
                    obStage.Append(strLine[++i]);
                }
                else if (!bInQuotes && c == '|')
                {
                    astrStages.Add(obStage.ToString().Trim());
                    obStage.Length = 0;
                }
                else if (c == '%' && i + 1 < strLine.Length && strLine[i + 1] == '%')
                {
                    obStage.Append(c);
                    i++;
                }
                else
                {
                    obStage.Append(c);
                }
            }
            astrStages.Add(obStage.ToString().Trim());

            string strInput = null;
            for (int i = 0; i < astrStages.Count; i++)
            {
                strInput = RunStage(astrStages[i], strInput, i == astrStages.Count - 1);
            }
        }

        /// <summary>
        /// Runs one program, or the built-in "type"; returns its output when another stage reads
        /// it, else lets it write straight to this program's output.
        /// </summary>
        private string RunStage(string strStage, string strInput, bool bLast)
        {
            string[] astrParts = SplitFirst(strStage);
            string strProgram = Unquote(astrParts[0]);
            if (strProgram.ToLower() == "type")
            {
                string strText = File.ReadAllText(Unquote(astrParts[1].Trim()).Replace('\\', '/'));
                m_iExitCode = 0;
                if (!bLast) return strText;
                Console.Write(strText);
                return null;
            }

            Process obProcess = new Process();
            obProcess.StartInfo.FileName = strProgram.Contains("\\") ? strProgram.Replace('\\', '/') : strProgram;
            obProcess.StartInfo.Arguments = astrParts[1];
            obProcess.StartInfo.UseShellExecute = false;
            obProcess.StartInfo.RedirectStandardInput = strInput != null;
            obProcess.StartInfo.RedirectStandardOutput = !bLast;
            Console.Out.Flush();
            try
            {
                obProcess.Start();
            }
            catch (Exception)
            {
                Console.Error.WriteLine("'" + strProgram + "' is not recognized as an internal or external command,");
                Console.Error.WriteLine("operable program or batch file.");
                m_iExitCode = 9009;
                return bLast ? null : "";
            }
            string strOutput = null;
            Thread obReader = null;
            if (!bLast)
            {
                obReader = new Thread(delegate() { strOutput = obProcess.StandardOutput.ReadToEnd(); });
                obReader.Start();
            }
            if (strInput != null)
            {
                obProcess.StandardInput.Write(strInput);
                obProcess.StandardInput.Close();
            }
            obProcess.WaitForExit();
            if (obReader != null) obReader.Join();
            m_iExitCode = obProcess.ExitCode;
            return strOutput;
        }

        /// <summary>
        /// The first word of a command (quoted or not) and the rest of it.
        /// </summary>
        private static string[] SplitFirst(string strText)
        {
            int iEnd = strText.StartsWith("\"") ? strText.IndexOf('"', 1) + 1 : strText.IndexOf(' ');
            if (iEnd <= 0) return new string[] { strText, "" };
            return new string[] { strText.Substring(0, iEnd), strText.Substring(iEnd).Trim() };
        }

        private static string Unquote(string strText)
        {
            return strText.Trim().Trim('"');
        }
    }
}
