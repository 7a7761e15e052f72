using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using rage;
using Rave.BuildManager.Infrastructure.Enums;
using Rave.BuildManager.Infrastructure.Interfaces;
using Rave.BuildManager.Popups;
using Rave.Instance;
using Rave.Types.ObjectBanks;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.BuildManager
{
    /// <summary>
    /// Runs the project's builds, each shown in a build window of its own: metadata builds through
    /// the metadata compiler, build sets on the build server. A build runs on a worker thread; its
    /// output, its result and what follows it come back to the UI thread. A build
    /// that cannot run is reported in its window, not thrown.
    /// </summary>
    public class BuildManager : IBuildManager
    {
        private readonly IWaveBrowser m_WaveBrowser;
        private readonly SynchronizationContext m_Context;

        /// <summary>
        /// Made on the UI thread, whose context the builds come back to (taken here, as Mono's
        /// Windows Forms puts its own context in place when a window is made). The wave browser's
        /// wave lists are reloaded after a build of waves.
        /// </summary>
        public BuildManager(IWaveBrowser waveBrowser)
        {
            m_WaveBrowser = waveBrowser;
            m_Context = SynchronizationContext.Current;
        }

        public event Action SaveAllBanks;

        /// <summary>
        /// Runs the metadata compiler on the type's definitions files, writing its code to the
        /// type's CodePath, or on its loaded banks, writing its data to the current platform's
        /// BuildOutput. Relative paths are taken from the project settings file's folder.
        /// </summary>
        public void Build(MetadataBuildType buildType, audMetadataType metadataType)
        {
            OnSaveAllBanks();

            // The files are taken here, where the banks belong; the build resolves the paths and
            // reports a missing one.
            string type = metadataType.Type;
            bool code = buildType == MetadataBuildType.Code;
            XmlBankManager bankManager;
            List<string> files = code
                                     ? metadataType.ObjectDefinitions.Select(definition => Configuration.ObjectXmlPath + definition.DefinitionsFile).ToList()
                                     : RaveInstance.AllBankManagers.TryGetValue(type, out bankManager)
                                           ? bankManager.Banks.Select(bank => bank.FilePath).ToList()
                                           : new List<string>();
            audProjectSettings settings = Configuration.ProjectSettings;
            Run(type + " " + buildType.ToString().ToLower() + " build",
                output =>
                    {
                        string arguments = code
                                               ? "-code -type " + type + " -output " + Quote(ProjectPath(metadataType.CodePath, "CodePath of " + type))
                                               : "-data -type " + type + " -platform " + settings.GetPlatformTag() + " -output "
                                                 + Quote(ProjectPath(settings.ResolvePath(settings.GetBuildOutputPath()), "BuildOutput"));
                        return RunCompiler(ProjectPath(Configuration.MetadataCompilerPath, "MetadataCompilerPath"),
                                           arguments + string.Concat(files.Select(file => " " + Quote(file))), output);
                    },
                null);
        }

        /// <summary>
        /// Sends the build set's job to the build server and shows the server's answer. After a
        /// build of waves the wave lists are reloaded.
        /// </summary>
        public void Build(audBuildSet buildSet, string platform, Action<bool> onFinished)
        {
            OnSaveAllBanks();

            var job = new StringBuilder();
            job.Append("BUILD " + buildSet.Name + "\n");
            job.Append("PLATFORM " + platform + "\n");
            foreach (audBuildElement element in buildSet.BuildElements)
            {
                job.Append("ELEMENT " + element.Type + " " + element.Name + "\n");
            }
            job.Append("END\n");

            string host = Configuration.ProjectSettings.GetServerHost();
            int port = Configuration.ProjectSettings.GetServerPort();
            bool waves = buildSet.BuildElements.Any(element => element.Type == audBuildElementType.Waves);
            Run(buildSet.Name + " build for " + platform,
                output => SendJob(host, port, job.ToString(), output),
                succeeded =>
                    {
                        if (succeeded && waves)
                        {
                            m_WaveBrowser.LoadWaveLists(true);
                        }
                        if (null != onFinished)
                        {
                            onFinished(succeeded);
                        }
                    });
        }

        private void OnSaveAllBanks()
        {
            if (null != SaveAllBanks)
            {
                SaveAllBanks();
            }
        }

        /// <summary>
        /// Shows a build window and runs the build on a worker thread. The build is given a way to
        /// add an output line and returns null when it succeeded, else why it failed; the window
        /// shows the result, then finished (when not null) is called with it.
        /// </summary>
        private void Run(string title, Func<Action<string>, string> build, Action<bool> finished)
        {
            var window = new frmBuildOutput(title);
            window.Show(RaveInstance.ActiveWindow);
            ErrorManager.WriteToLog("Info", "Starting the " + title);

            new Thread(() =>
                {
                    string failure;
                    try
                    {
                        failure = build(line => m_Context.Post(state => window.AddLine(line), null));
                    }
                    catch (Exception e)
                    {
                        failure = e.Message;
                    }
                    m_Context.Post(state =>
                        {
                            ErrorManager.WriteToLog(null == failure ? "Info" : "Error", "The " + title + (null == failure ? " succeeded" : " failed: " + failure));
                            window.ShowResult(null == failure, failure ?? "Build succeeded");
                            if (null != finished)
                            {
                                finished(null == failure);
                            }
                        }, null);
                }) { IsBackground = true, Name = title }.Start();
        }

        /// <summary>
        /// Runs the metadata compiler, handing on each line it prints.
        /// </summary>
        private static string RunCompiler(string compiler, string arguments, Action<string> output)
        {
            var startInfo = new ProcessStartInfo(compiler, arguments)
                                {
                                    UseShellExecute = false,
                                    CreateNoWindow = true,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true
                                };
            using (var process = new Process { StartInfo = startInfo })
            {
                DataReceivedEventHandler received = (sender, e) =>
                    {
                        if (null != e.Data)
                        {
                            output(e.Data);
                        }
                    };
                process.OutputDataReceived += received;
                process.ErrorDataReceived += received;
                output(compiler + " " + arguments);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                return 0 == process.ExitCode ? null : "The metadata compiler ended with exit code " + process.ExitCode;
            }
        }

        /// <summary>
        /// Sends the job to the build server and hands on each line of its answer but the last,
        /// which is SUCCEEDED, FAILED reason or REFUSED reason.
        /// </summary>
        private static string SendJob(string host, int port, string job, Action<string> output)
        {
            TcpClient server;
            try
            {
                server = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                return "The build server " + host + ":" + port + " cannot be reached: " + e.Message;
            }
            using (server)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(job);
                server.GetStream().Write(bytes, 0, bytes.Length);
                var reader = new StreamReader(server.GetStream(), Encoding.UTF8);
                string line;
                while (null != (line = reader.ReadLine()))
                {
                    if (line == "SUCCEEDED")
                    {
                        return null;
                    }
                    if (line.StartsWith("FAILED") || line.StartsWith("REFUSED"))
                    {
                        return "The build server answered " + line;
                    }
                    output(line);
                }
            }
            return "The build server closed the connection before the result";
        }

        /// <summary>
        /// A path of the project settings, taken from the settings file's folder when relative;
        /// throws naming the setting when the settings have none.
        /// </summary>
        private static string ProjectPath(string path, string setting)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The project settings give no " + setting);
            }
            return Configuration.ProjectPath(path);
        }

        private static string Quote(string argument)
        {
            return "\"" + argument + "\"";
        }
    }
}
