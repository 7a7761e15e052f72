using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;

namespace Rave.Plugins
{
    /// <summary>
    /// Loads the plug-ins of the project's RAVEPlugins section. Each Plugin node names its assembly
    /// in an Assembly element (relative to Rave's folder unless absolute); every plug-in class in
    /// it is created and initialised with the node. A plug-in that fails to load or initialise is
    /// reported to the user and left out.
    /// </summary>
    public class PluginManager
    {
        public PluginManager(XmlNode[] pluginNodes)
        {
            ReportPlugins = new List<IRAVEReportPlugin>();
            EditorPlugins = new List<IRAVEEditorPlugin>();

            foreach (XmlNode pluginNode in pluginNodes)
            {
                XmlNode assemblyNode = pluginNode.SelectSingleNode("Assembly");
                string assemblyName = null == assemblyNode ? "(no Assembly element)" : assemblyNode.InnerText;
                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName));
                    foreach (Type type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IRAVEPlugin).IsAssignableFrom(t)))
                    {
                        var plugin = (IRAVEPlugin)Activator.CreateInstance(type);
                        if (!plugin.Init(pluginNode))
                        {
                            ErrorManager.HandleError("Failed to initialise plugin " + type.FullName + " from " + assemblyName);
                            continue;
                        }
                        if (plugin is IRAVEReportPlugin)
                        {
                            ReportPlugins.Add((IRAVEReportPlugin)plugin);
                        }
                        if (plugin is IRAVEEditorPlugin)
                        {
                            EditorPlugins.Add((IRAVEEditorPlugin)plugin);
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.HandleError("Failed to load plugin " + assemblyName + ": " + e.Message);
                }
            }
        }

        public List<IRAVEReportPlugin> ReportPlugins { get; private set; }

        public List<IRAVEEditorPlugin> EditorPlugins { get; private set; }
    }
}
