using System;
using Rave.Utils;

namespace RaveReportHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RaveReportHost <project settings file> <report name>");
                return 2;
            }

            ErrorManager.Init(Configuration.LogDirectoryPath);
            if (!ProjectLoading.LoadProject(args[0]))
            {
                return 1;
            }
            return 0;
        }
    }
}
