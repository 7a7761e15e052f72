using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using rage;

namespace Rave.Utils
{
    /// <summary>
    /// The current project and its settings. InitProject takes the project chosen in the project
    /// loader, LoadProjectSettings reads its settings file; the other members hand on what the
    /// settings hold.
    /// </summary>
    public static class Configuration
    {
        private static audProjectEntry m_Project;

        /// <summary>
        /// Folder of the log files, in the user's local application data.
        /// </summary>
        public static string LogDirectoryPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rave", "Logs");
            }
        }

        public static audProjectSettings ProjectSettings { get; private set; }

        public static string ProjectName
        {
            get { return ProjectSettings.GetProjectName(); }
        }

        public static IEnumerable<PlatformSetting> PlatformSettings
        {
            get { return ProjectSettings.GetPlatformSettings().Cast<PlatformSetting>(); }
        }

        public static audMetadataType[] MetadataTypes
        {
            get { return ProjectSettings.GetMetadataTypes(); }
        }

        public static audMetadataFile[] MetadataFiles
        {
            get { return ProjectSettings.GetMetadataSettings(); }
        }

        public static List<audBuildSet> BuildSets
        {
            get { return ProjectSettings.BatchBuilds; }
        }

        /// <summary>
        /// The object XML folder (AssetPaths/SoundXml), taken from the settings file's folder when
        /// relative. It always ends in a separator, as callers append paths to it.
        /// </summary>
        public static string ObjectXmlPath { get; private set; }

        /// <summary>
        /// Null until project settings are loaded, so the assembly resolver can run at any time.
        /// </summary>
        public static string[] MetadataCompilerJitPaths
        {
            get { return null == ProjectSettings ? null : ProjectSettings.MetadataCompilerJitPaths; }
        }

        public static string MetadataCompilerPath
        {
            get { return ProjectSettings.GetMetadataCompilerPath(); }
        }

        public static string WaveBuildToolsPath
        {
            get { return ProjectSettings.GetBuildToolsPath(); }
        }

        public static XmlNode[] RavePlugins
        {
            get { return ProjectSettings.GetRavePlugins(); }
        }

        /// <summary>
        /// A path of the settings, taken from the settings file's folder when relative.
        /// </summary>
        public static string ProjectPath(string path)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ProjectSettings.Path)), path);
        }

        public static void InitProject(audProjectEntry project)
        {
            m_Project = project;
        }

        /// <summary>
        /// Reads the current project's settings file. Returns false, after telling the user why,
        /// when it can't be read.
        /// </summary>
        public static bool LoadProjectSettings()
        {
            try
            {
                ProjectSettings = new audProjectSettings(m_Project.ProjectSettings);
            }
            catch (Exception e)
            {
                ErrorManager.HandleError("Failed to load project settings for " + m_Project.Name + ": " + e.Message);
                return false;
            }

            string objectXmlPath = ProjectPath(ProjectSettings.GetSoundXmlPath());
            if (!objectXmlPath.EndsWith("/") && !objectXmlPath.EndsWith("\\"))
            {
                objectXmlPath += Path.DirectorySeparatorChar;
            }
            ObjectXmlPath = objectXmlPath;
            return true;
        }
    }
}
