using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using RaveReportHost;
using Tests.ToolClasses;
using Xunit;

// Mono's Windows Forms (windows of several test threads at once) and the process-wide PATH and
// TEMP that the tool tests set do not bear tests running side by side: all run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Rave
{
    /// <summary>
    /// Rave keeps its loaded project in statics, so the Rave tests run one at a time.
    /// </summary>
    [CollectionDefinition("Rave")]
    public class RaveCollection
    {
    }

    /// <summary>
    /// A copy of the sample project in a temp folder, loaded as Rave loads it at start-up.
    /// </summary>
    public sealed class RaveSample : IDisposable
    {
        public RaveSample() : this(Path.GetTempPath())
        {
        }

        /// <summary>
        /// The copy in a fresh folder under the parent folder given.
        /// </summary>
        public RaveSample(string parent)
        {
            Stubs.PutOnPath();
            m_Temp = new TempFolder(parent);
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RaveSample");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            SettingsPath = Path.Combine(Folder, "ProjectSettings.xml");

            RaveInstance.AllTypeDefinitions.Clear();
            RaveInstance.AllBankManagers.Clear();
            RaveInstance.ObjectLookupTables.Clear();
            RaveInstance.CheckedOutBanks.Clear();
        }

        private readonly TempFolder m_Temp;

        public string Folder
        {
            get { return m_Temp.Path; }
        }

        public string SettingsPath { get; private set; }

        public void Load()
        {
            Assert.True(ProjectLoading.LoadProject(SettingsPath));
        }

        public void Dispose()
        {
            m_Temp.Dispose();
        }
    }

    /// <summary>
    /// Answers the message boxes shown on this thread while it lives, as a user would: a WinForms
    /// timer, ticking inside the box's own message loop, presses the button with the given text.
    /// The captions of the boxes answered are kept.
    /// </summary>
    public sealed class MessageBoxAnswer : IDisposable
    {
        private readonly Timer m_Timer = new Timer { Interval = 100 };

        public MessageBoxAnswer(string buttonText)
        {
            Captions = new List<string>();
            m_Timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList())
                    {
                        Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", string.Empty) == buttonText);
                        if (null != button)
                        {
                            Captions.Add(form.Text);
                            button.PerformClick();
                        }
                    }
                };
            m_Timer.Start();
        }

        public List<string> Captions { get; private set; }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }
}
