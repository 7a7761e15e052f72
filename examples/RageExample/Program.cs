/*
 * Reads a project settings file, either the first argument or ProjectSettings.xml beside the
 * program, and prints the project, its metadata types and each platform's settings. It then adds
 * or updates the project in a project list in the temp folder and saves that list.
 */
using System;
using System.IO;
using rage;

namespace RageExample
{
    /// <summary>
    /// Loads a project settings file (the sample beside the program by default), prints what it
    /// holds for each platform, and records the project in a project list.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectSettings.xml");
            audProjectSettings settings = new audProjectSettings(settingsPath);
            Console.WriteLine("Project: " + settings.GetProjectName());
            foreach (audMetadataType type in settings.GetMetadataTypes())
            {
                Console.WriteLine("Metadata type: " + type.Type + " (" + type.ObjectDefinitions.Length + " definition file(s))");
            }
            foreach (PlatformSetting platform in settings.GetPlatformSettings())
            {
                // Set before the two queries that follow, so each line is printed with its own
                // platform current.
                settings.SetCurrentPlatform(platform);
                Console.WriteLine(platform + ": big endian " + settings.IsBigEndian() + ", build info " + settings.ResolvePath(platform.BuildInfo));
            }

            string listPath = Path.Combine(Path.GetTempPath(), "RageExample", "ProjectList.xml");
            audProjectList list = new audProjectList(listPath);
            // An entry with the same name is reused, so running again does not add a duplicate;
            // otherwise a new entry is created.
            audProjectEntry entry = list.Projects.Find(p => p.Name == settings.GetProjectName()) ?? list.CreateProject();
            entry.Name = settings.GetProjectName();
            list.RemeberProject(entry.Name);
            list.Save();
            Console.WriteLine("Project list " + listPath + " holds " + list.Projects.Count + " project(s)");
        }
    }
}
