// Stand-in for Sysinternals handle.exe, as rageFileUtilities.GetOpenHandles runs it:
// handle.exe path. It lists the files and folders open in any process whose name contains the
// path, one line each in handle's form "process pid: 1234 type: File 1C: /the/path", from the
// open file descriptors under /proc. Mono splits a started program's arguments as a shell does,
// dropping the backslashes of "\folder\file", so names are compared without their separators,
// case ignored.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace HandleStandIn
{
    public class Program
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string strPath, byte[] abBuffer, int iSize);

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: handle.exe path");
                return 1;
            }
            string strSearch = args[0].Replace("\\", "").Replace("/", "");
            byte[] abTarget = new byte[4096];
            foreach (string strProcess in Directory.GetDirectories("/proc"))
            {
                int iPid;
                if (!int.TryParse(Path.GetFileName(strProcess), out iPid)) continue;
                string[] astrFds;
                string strName;
                try
                {
                    astrFds = Directory.GetFiles(strProcess + "/fd");
                    strName = File.ReadAllText(strProcess + "/comm").Trim();
                }
                catch (Exception)
                {
                    // Processes of other users, or gone already.
                    continue;
                }
                foreach (string strFd in astrFds)
                {
                    int iLength = readlink(strFd, abTarget, abTarget.Length);
                    if (iLength <= 0) continue;
                    string strTarget = Encoding.UTF8.GetString(abTarget, 0, iLength);
                    if (strTarget.Replace("/", "").IndexOf(strSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Console.WriteLine("{0,-18} pid: {1,-6} type: File {2,10:X}: {3}", strName, iPid, int.Parse(Path.GetFileName(strFd)), strTarget);
                    }
                }
            }
            return 0;
        }
    }
}
