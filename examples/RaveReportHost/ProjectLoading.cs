/*
 * Fills RaveInstance's shared tables from one settings file. Every step reads Configuration, so
 * the project entry and its settings come first, and a false return means nothing else was loaded.
 * Type definitions and the compiler must exist before any bank loads. Template banks load before
 * object banks. References are computed only after every bank manager has loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using rage;
using rage.ToolLib;
using rage.ToolLib.Logging;
using Rave.Instance;
using Rave.Metadata;
using Rave.Plugins;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.Utils;

namespace RaveReportHost
{
    /// <summary>
    /// Loads a project through Rave's core classes in the order Rave's start-up (App.LoadProject)
    /// uses them: settings, plug-ins, type definitions, templates, objects, references. The syncs,
    /// the remote control and the windows of that start-up are left out.
    /// </summary>
    public static class ProjectLoading
    {
        public static bool LoadProject(string projectSettingsPath)
        {
            // The entry is built on a detached Project element and named after the file without
            // its extension; for example, C:\proj\Game.xml gives the name Game.
            var project = new audProjectEntry(new XmlDocument().CreateElement("Project"))
                              {
                                  Name = Path.GetFileNameWithoutExtension(projectSettingsPath),
                                  ProjectSettings = projectSettingsPath
                              };
            Configuration.InitProject(project);
            // LoadProjectSettings has already logged and shown the reason, so this only reports
            // failure.
            if (!Configuration.LoadProjectSettings())
            {
                return false;
            }

            // Plug-ins load only when the settings list some; otherwise PluginManager is left as
            // it was, and Program checks it for null.
            if (null != Configuration.RavePlugins)
            {
                RaveInstance.PluginManager = new PluginManager(Configuration.RavePlugins);
            }

            LoadTypeDefinitions();
            LoadTemplateData();
            LoadObjectData();
            foreach (var bankManager in RaveInstance.AllBankManagers.Values)
            {
                bankManager.ComputeReferences();
            }
            return true;
        }

        private static void LoadTypeDefinitions()
        {
            foreach (audMetadataType type in Configuration.MetadataTypes)
            {
                var paths = new List<string>();
                foreach (audObjectDefinition objectDefinitionFile in type.ObjectDefinitions)
                {
                    // ObjectXmlPath always ends in a separator, so plain concatenation gives the
                    // file's path.
                    paths.Add(Configuration.ObjectXmlPath + objectDefinitionFile.DefinitionsFile);
                }
                RaveInstance.AllTypeDefinitions.Add(type.Type, new Rave.TypeDefinitions.TypeDefinitions(paths.ToArray(), type.SchemaPath));
            }
            // The compiler's log entries go to a NullLogWriter and are discarded; the compiler is
            // made after every type definition is added.
            var log = new XmlLog(new NullLogWriter(), new ContextStack(), "MetadataCompilerOutput");
            RaveInstance.XmlBankCompiler = new XmlBankMetaDataCompiler(log, Configuration.ProjectSettings);
        }

        private static void LoadTemplateData()
        {
            foreach (audMetadataType type in Configuration.MetadataTypes)
            {
                if (type.TemplatePath != null)
                {
                    // Stored under the upper-cased type plus _TEMPLATE, so it stays apart from the
                    // object bank manager that LoadObjectData adds under the plain upper-cased
                    // name.
                    var bankManager = new XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers);
                    bankManager.LoadBanks(Path.Combine(Configuration.ObjectXmlPath, type.TemplatePath), string.Empty,
                                          type.Type.ToUpper(), RaveInstance.AllTypeDefinitions[type.Type], BankTypes.Template);
                    RaveInstance.AllBankManagers.Add(type.Type.ToUpper() + "_TEMPLATE", bankManager);

                    var metadataCompiler = RaveInstance.XmlBankCompiler.MetadataManagers[type.Type.ToUpper()].Compiler;
                    // Cleared before the loop, then given an XDocument copy of each template bank
                    // of this type.
                    metadataCompiler.ClearTemplates();
                    foreach (var bank in bankManager.Banks)
                    {
                        metadataCompiler.LoadTemplates(bank.Document.ToXDoc());
                    }
                }
            }
        }

        private static void LoadObjectData()
        {
            foreach (audMetadataFile file in Configuration.MetadataFiles)
            {
                // Files hidden from the browser get neither a lookup table nor banks.
                if (!file.ShowInBrowser)
                {
                    continue;
                }

                string typeName = file.Type.ToUpper();
                // Each type and episode pair gets its own name table that ignores case, so a
                // lookup of foo finds Foo.
                RaveInstance.ObjectLookupTables.Add(new ObjectLookupId(typeName, file.Episode),
                                                    new Dictionary<string, IObjectInstance>(StringComparer.InvariantCultureIgnoreCase));
                // Metadata files of one type share a bank manager: the first creates it, and later
                // files load their banks into it.
                if (!RaveInstance.AllBankManagers.ContainsKey(typeName))
                {
                    RaveInstance.AllBankManagers.Add(typeName, new XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers));
                }
                RaveInstance.AllBankManagers[typeName].LoadBanks(Configuration.ObjectXmlPath + file.DataPath, file.Episode.ToUpper(),
                                                                 typeName, RaveInstance.AllTypeDefinitions[typeName], BankTypes.Object);
            }
        }
    }
}
