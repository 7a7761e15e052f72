using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;

namespace RaveReportHost
{
    /// <summary>
    /// Loads a Rave project and runs one of its report plug-ins, as Rave's Reports menu does, then
    /// keeps the report window open until it is closed.
    /// </summary>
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
            try
            {
                if (!ProjectLoading.LoadProject(Path.GetFullPath(args[0])))
                {
                    return 1;
                }
            }
            catch (Exception e)
            {
                // As Rave's start-up: the error is logged and shown, and the host ends.
                ErrorManager.HandleError(e);
                return 1;
            }

            IRAVEReportPlugin report = null == RaveInstance.PluginManager
                                           ? null
                                           : RaveInstance.PluginManager.ReportPlugins.FirstOrDefault(plugin => plugin.GetName() == args[1]);
            if (null == report)
            {
                Console.Error.WriteLine("No report named " + args[1]);
                return 1;
            }

            // As the main window's Report_Click; the host has no wave browser or object browsers.
            report.DisplayResults(RaveInstance.WaveBrowser, new Dictionary<string, IObjectBrowser>());
            Console.WriteLine("Report written to " + Path.Combine(Path.GetTempPath(), args[1] + "_report.html"));
            Application.Run(Application.OpenForms.Cast<Form>().Last());
            return 0;
        }
    }
}
