/*
 * Reads Visual Studio solution and project files as plain text, line by line, to find a project's
 * file, check whether it defines a build configuration and work out the file its build produces.
 * DetermineProjectTypeAndFilename gives the project path and its upper-cased extension, which
 * HasConfiguration uses to pick a parser for .vcproj, .csproj or .vdproj text. GetOutputFilename
 * reads the VC project attributes of the chosen configuration, expands $(...) tokens through
 * ResolveEnvironmentVariables and makes the path absolute. Read errors and lookup failures come
 * back as a rageStatus out argument carrying a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Holds only static members and keeps no per-instance state; GetOutputFilename briefly changes
    /// the process's current directory while it probes for files.
    /// </summary>
    public class VisualStudioProjectParser
    {
        // PURPOSE: Determines the project filename and type based on a solution and project
        // PARAM: solution - The full path to the solution to query
        // PARAM: project - The local Visual Studio project name to operator on (if no project is specified the base solution name is used)
        // PARAM: projectType - On return, the type of project being queried
        // PARAM: projectFilename - On return, the full path to the project file for the specified project name
        // PARAM: obStatus - On return, an updated rageStatus object that indicates the success or failure of the function
        public static void DetermineProjectTypeAndFilename (string solution, string project, out string projectType, out string projectFilename, out rageStatus obStatus)
        {
            // Both outputs start empty and the status starts as success, so each early return
            // leaves them assigned.
            projectFilename = string.Empty;
            projectType = string.Empty;
            obStatus = new rageStatus();

            // Open the solution file and fine the project file name
            TextReader textReader = null;
            try
            {
                // Each project entry in a solution is a line such as Project("{...}") = "Foo",
                // "Foo\Foo.vcproj", ... where the first comma separates the part holding the name
                // from the quoted relative path.
                textReader = new StreamReader (solution);

                string firstProject = null;
                // With no project given, the solution's base name is the name looked for, so
                // C:\src\Foo.sln looks for an entry whose first part contains Foo.
                string solutionWithoutExtension = Path.GetFileNameWithoutExtension (solution);
                string solutionProjectLine = textReader.ReadLine();
                while (null != solutionProjectLine)
                {
                    // Only lines beginning with Project are considered; all other solution lines
                    // are skipped.
                    if (solutionProjectLine.StartsWith ("Project"))
                    {
                        // Splitting on commas leaves the type and name in the first piece and the
                        // quoted path in the second; lines with fewer than two pieces are ignored.
                        string [] lineParts = solutionProjectLine.Trim().Split(',');
                        if (2 <= lineParts.Length)
                        {
                            // The first project path seen is kept as a fallback for when no entry
                            // matches the name.
                            if (String.IsNullOrEmpty (firstProject))
                            {
                                firstProject = lineParts[1].Trim().Trim('"');
                            }

                            // The name test is a substring match on the first piece, so the first
                            // entry whose piece contains the name wins and scanning stops; Foo
                            // would also match an entry named FooTests that comes earlier.
                            if ((string.IsNullOrEmpty (project) && lineParts[0].Contains (solutionWithoutExtension)) ||
                                (!string.IsNullOrEmpty (project) && lineParts[0].Contains (project)))
                            {
                                // Trimming spaces and then quotes turns "Foo\Foo.vcproj" into
                                // Foo\Foo.vcproj, still relative to the solution folder.
                                projectFilename = lineParts[1].Trim().Trim('"');
                                break;
                            }
                        }
                    }
                    solutionProjectLine = textReader.ReadLine();
                }
                textReader.Close();

                // If no entry matched, the first project in the solution is used instead.
                if (string.IsNullOrEmpty (projectFilename) && !string.IsNullOrEmpty (firstProject))
                {
                    projectFilename = firstProject;
                }
            }
            catch (Exception ex)
            {
                // A read failure closes the reader and returns the exception message as the
                // status, leaving projectType empty and skipping the path and existence checks
                // below.
                if (null != textReader)
                {
                    textReader.Close();
                    textReader = null;
                }

                obStatus = new rageStatus(ex.Message);
                return;
            }

            // The relative path is resolved against the solution's folder; with no Project lines
            // at all projectFilename is empty, so this yields the folder itself, which then fails
            // the existence check below.
            projectFilename = Path.GetFullPath(Path.Combine(Path.GetDirectoryName (solution), projectFilename));
            string projectExtension = Path.GetExtension (projectFilename);
            // A path with no extension leaves projectType empty, which HasConfiguration then
            // rejects as an unknown type.
            if (!string.IsNullOrEmpty (projectExtension))
            {
                // Upper-casing gives values such as .VCPROJ that line up with the extension
                // constants HasConfiguration compares against.
                projectType = projectExtension.ToUpper();
            }

            // A missing project file ends with a failure status, though projectFilename and
            // projectType are still filled in for the caller.
            if (!File.Exists(projectFilename))
            {
                obStatus = new rageStatus(string.Format("Unable to determine the file extension for '{0}'.", projectFilename));
                return;
            }
            obStatus = new rageStatus();
        }

        // PURPOSE: Determines if the current project has a specified configuration
        // PARAM: projectFilename - The full path to the project to query
        // PARAM: projectType - The type of project that is being queried
        // PARAM: configuration - The name of the configuration in the form of Debug|Win32 to query
        // PARAM: obStatus - On return, an updated rageStatus object that indicates the success or failure of the function
        public static bool HasConfiguration (string projectFilename, string projectType, string configuration, out rageStatus obStatus)
        {
            // String.Compare with ignoreCase true makes the choice case-insensitive, so .vcproj
            // and .VCPROJ both pick the VC parser; the chosen parser sets obStatus.
            if (String.Compare (projectType, m_VCProjExtension, true) == 0)
            {
                return VCProjHasConfiguration (projectFilename, configuration, out obStatus);
            }
            else if (String.Compare (projectType, m_CSProjExtension, true) == 0)
            {
                return CSProjHasConfiguration (projectFilename, configuration, out obStatus);
            }
            else if (String.Compare(projectType, m_VDProjExtension, true) == 0)
            {
                return VDProjHasConfiguration(projectFilename, configuration, out obStatus);
            }
            else
            {
                // Any other extension, including the empty type left by a failed lookup, gives a
                // failure status and false.
                obStatus = new rageStatus(string.Format("{0} is an unknown project type!  Can not parse project {1} for configuration existence.", projectType, projectFilename));
            }

            return false;
        }

        // PURPOSE: Determines if the current VCPROJ project has a specified configuration
        // PARAM: projectFilename - The full path to the project to query
        // PARAM: configuration - The name of the configuration in the form of Debug|Win32 to query
        // PARAM: obStatus - On return, an updated rageStatus object that indicates the success or failure of the function
        private static bool VCProjHasConfiguration (string projectFilename, string configuration, out rageStatus obStatus)
        {
            string projectName = null;
            string projectPlatformName = null;
            string parsedConfigurationName = null;

            TextReader textReader = null;
            try
            {
                // The project is scanned as text rather than parsed as XML; the flags below track
                // whether the current line is inside the Configurations section and inside one
                // Configuration element of it.
                textReader = new StreamReader(projectFilename);

                string textLine = textReader.ReadLine();

                bool foundConfigurationStart = false;
                bool foundProjectConfigurationStart = false;
                bool foundMatchingProjectConfiguration = false;
                while (null != textLine)
                {
                    if (!foundConfigurationStart)
                    {
                        if (textLine.Contains("Configurations"))
                        {
                            foundConfigurationStart = true;
                        }
                        else
                        {
                            // Before the section opens, the first line with a Name= attribute is
                            // kept; splitting on quotes turns Name="Foo" into Name= and Foo, so
                            // the second piece is the value.
                            if ((null == parsedConfigurationName) && textLine.Contains("Name="))
                            {
                                string[] lineParts = textLine.Trim().Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                                if (2 <= lineParts.Length)
                                {
                                    parsedConfigurationName = lineParts[1];
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!foundProjectConfigurationStart)
                        {
                            // The closing /Configurations test comes first because that line also
                            // contains the word Configuration.
                            if (textLine.Contains("/Configurations"))
                            {
                                foundConfigurationStart = false;
                                if ((null != projectName) && (null != parsedConfigurationName) && (null != projectPlatformName))
                                {
                                    // we have found our match so lets return
                                    break;
                                }
                            }
                            else if (textLine.Contains("Configuration"))
                            {
                                // Any other line mentioning Configuration, such as an opening
                                // <Configuration tag, starts an element; that opening line itself
                                // is not checked for the name.
                                foundProjectConfigurationStart = true;
                            }
                        }
                        else
                        {
                            if (textLine.Contains("</Configuration>"))
                            {
                                // The closing tag ends the element, so the next Configuration line
                                // starts a fresh one.
                                foundProjectConfigurationStart = false;
                                foundMatchingProjectConfiguration = false;
                                if ((null != projectName) && (null != parsedConfigurationName) && (null != projectPlatformName))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Inside an element, a line holding Name="Debug|Win32" exactly,
                                // with case, matches configuration Debug|Win32; tool lines carry
                                // their own Name values, which differ from it.
                                if ((false == foundMatchingProjectConfiguration) &&
                                    textLine.Contains(string.Format("Name=\"{0}\"", configuration)))
                                {
                                    // The reader is closed before this early return because the
                                    // close after the loop is skipped.
                                    textReader.Close();
                                    obStatus = new rageStatus();
                                    return true;
                                }
                            }
                        }
                    }
                    textLine = textReader.ReadLine();
                }
                textReader.Close();
            }
            catch (Exception ex)
            {
                if (null != textReader)
                {
                    textReader.Close();
                    textReader = null;
                }

                obStatus = new rageStatus(ex.Message);
                return false;
            }

            // Reaching the end of the file, or leaving the loop at a break, without a match gives
            // a failure status and false.
            obStatus = new rageStatus(string.Format("Unable to find configuration {0} for project {1}.", configuration, projectFilename));
            return false;
        }

        // PURPOSE: Determines if the current C# project has a specified configuration
        // PARAM: projectFilename - The full path to the project to query
        // PARAM: configuration - The name of the configuration in the form of Debug|Win32 to query
        // PARAM: obStatus - On return, an updated rageStatus object that indicates the success or failure of the function
        private static bool CSProjHasConfiguration (string projectFilename, string configuration, out rageStatus obStatus)
        {
            // The status starts as success so the early true returns below need not set it.
            obStatus = new rageStatus();
            // Mixed Platforms is swapped for AnyCPU, so Release|Mixed Platforms is looked for as
            // Release|AnyCPU.
            string commonConfiguration = configuration.Replace("Mixed Platforms", "AnyCPU");

            TextReader textReader = null;
            try
            {
                textReader = new StreamReader (projectFilename);

                string textLine = textReader.ReadLine();

                // foundConfigurationGroup marks being inside a property group; the two match flags
                // record whether that group's Configuration and Platform values fit the wanted
                // configuration.
                bool foundConfigurationGroup = false;
                bool foundMatchingConfigurationGroup = false;
                bool foundMatchingConfiguration = false;
                bool foundMatchingPlatform = false;
                while (null != textLine)
                {
                    if (!foundConfigurationGroup && !foundMatchingConfigurationGroup)
                    {
                        // Outside a group each <PropertyGroup line is examined; a Condition
                        // holding the configuration in its swapped form, or with spaces removed so
                        // Debug|Any CPU becomes Debug|AnyCPU, is an immediate match.
                        if (textLine.Contains("<PropertyGroup"))
                        {
                            if (textLine.Contains("Condition"))
                            {
                                // e.g. <PropertyGroup Condition=" '$(Configuration)|$(Platform)' == 'Debug|x86' ">
                                if (textLine.Contains(commonConfiguration) || textLine.Contains (configuration.Replace(" ", string.Empty)))
                                {
                                    textReader.Close();
                                    return true;
                                }
                            }
                            // Any other group start, conditional or not, is entered so its
                            // Configuration and Platform elements can be checked.
                            foundConfigurationGroup = true;
                        }
                    }
                    else if (foundConfigurationGroup)
                    {
                        string [] lineParts;

                        if (textLine.Contains("</PropertyGroup>"))
                        {
                            // Leaving the group clears both partial matches, so a configuration
                            // and a platform only count when found in the same group.
                            foundConfigurationGroup = false;
                            foundMatchingPlatform = false;
                            foundMatchingConfiguration = false;
                        }
                        else if (textLine.Contains("Configuration"))
                        {
                            // e.g. <Configuration>Debug</Configuration>
                            lineParts = textLine.Trim().Split(new char[2] {'<','>'}, StringSplitOptions.RemoveEmptyEntries);
                            // Splitting on angle brackets turns <Configuration
                            // Condition="...">Debug</Configuration> into the tag text, Debug and
                            // /Configuration, so the second piece is the element value.
                            if (2 <= lineParts.Length)
                            {
                                // Both the Configuration and the Platform element values are
                                // looked for in the whole configuration string, with the swap
                                // above, ignoring case, as in Debug within Debug|AnyCPU.
                                if (commonConfiguration.ToUpper().Contains(lineParts[1].ToUpper()))
                                {
                                    foundMatchingConfiguration = true;
                                }
                            }
                        }
                        else if (textLine.Contains("Platform"))
                        {
                            // e.g. <Platform>x86</Platform>
                            lineParts = textLine.Trim().Split(new char[2] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
                            // This branch runs only for lines without Configuration, so a
                            // PlatformTarget element is read here too and compared the same way.
                            if (2 <= lineParts.Length)
                            {
                                if (commonConfiguration.ToUpper().Contains(lineParts[1].ToUpper()))
                                {
                                    foundMatchingPlatform = true;
                                }
                            }
                        }

                        // Both must match within one group; a default group holding <Configuration
                        // ...>Debug</Configuration> and <Platform ...>AnyCPU</Platform> matches
                        // Debug|AnyCPU here.
                        if (foundMatchingConfiguration && foundMatchingPlatform)
                        {
                            textReader.Close();
                            return true;
                        }
                    }
                    else if (foundMatchingConfigurationGroup && textLine.Contains("</PropertyGroup>"))
                    {
                        // we found the end of a group that should match our search
                        foundConfigurationGroup = false;
                        foundMatchingPlatform = false;
                        foundMatchingConfiguration = false;
                    }

                    textLine = textReader.ReadLine();
                }
                textReader.Close();
            }
            catch (Exception ex)
            {
                if (null != textReader)
                {
                    textReader.Close();
                    textReader = null;
                }

                obStatus = new rageStatus(ex.Message);
                return false;
            }

            // No matching group by the end of the file gives a failure status and false.
            obStatus = new rageStatus(string.Format("Unable to find configuration {0} for project {1}.", configuration, projectFilename));
            return false;
        }

        /// <summary>
        /// Walks .vdproj text, where each section is a quoted name line followed by brace-delimited
        /// lines, and reports whether the Configurations section holds a subsection whose name
        /// equals configuration exactly.
        /// </summary>
        private static bool VDProjHasConfiguration(string projectFilename, string configuration, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            string commonConfiguration = configuration.Replace("Mixed Platforms", "AnyCPU");

            TextReader textReader = null;
            try
            {
                textReader = new StreamReader(projectFilename);

                // The stack holds the names of open sections so each closing brace can tell which
                // section it ends.
                Stack<string> propertyStack = new Stack<string>();
                string currentProperty = null;
                bool inConfigProperty = false;
                bool inCorrectConfiguration = false;

                string textLine = textReader.ReadLine();
                while (textLine != null)
                {
                    // A trimmed line starting with a quote and lacking " = " is a section name
                    // such as "Configurations"; key/value lines contain " = " and are not treated
                    // as names.
                    if (textLine.Trim().StartsWith("\"") && !textLine.Contains(" = "))
                    {
                        currentProperty = textLine.Trim().Trim('\"');
                    }
                    else if (textLine.Trim() == "{" && currentProperty != null)
                    {
                        // An opening brace pushes the pending name and then clears it, so a later
                        // closing brace is known to belong to a pushed section.
                        propertyStack.Push(currentProperty);
                        if (!inConfigProperty && currentProperty == "Configurations")
                        {
                            inConfigProperty = true;
                        }
                        else if (inConfigProperty && !inCorrectConfiguration && currentProperty == configuration)
                        {
                            // we have found our match so lets return
                            textReader.Close();
                            // Any section opened anywhere inside Configurations whose name equals
                            // configuration exactly, with case, is a match, so a "Debug"
                            // subsection matches Debug but not Debug|Win32.
                            return true;
                        }
                        currentProperty = null;
                    }
                    else if (textLine.Trim() == "}" && currentProperty == null)
                    {
                        // A closing brace only pops when no name is pending; on an empty stack Pop
                        // throws, which the catch below turns into a failure status.
                        string ending = propertyStack.Pop();
                        if (ending == configuration)
                        {
                            inCorrectConfiguration = false;
                        }
                        else if (ending == "Configurations")
                        {
                            // Leaving the Configurations section stops name matching in later
                            // sections.
                            inConfigProperty = false;
                        }
                    }

                    textLine = textReader.ReadLine();
                }
                textReader.Close();
            }
            catch (Exception ex)
            {
                if (null != textReader)
                {
                    textReader.Close();
                    textReader = null;
                }

                obStatus = new rageStatus(ex.Message);
                return false;
            }

            obStatus = new rageStatus(string.Format("Unable to find configuration {0} for project {1}.", configuration, projectFilename));
            return false;
        }

        // PURPOSE: Determines the filename of the output file that the project will create in the specified configuration
        // PARAM: solution - The full path to the solution to query (this is used for reporting purposes only)
        // PARAM: projectFilename - The full path to the project to query
        // PARAM: configuration - The name of the configuration in the form of Debug|Win32 to query
        // PARAM: outputFilenameExtension - On input this is set to the default extension that should be used if none is found
        //                                  On output this is set to the extension of the output filename that will be returned
        // PARAM: obStatus - On return, an updated rageStatus object that indicates the success or failure of the function
        public static string GetOutputFilename (string solution, string projectFilename, string configuration, ref string outputFilenameExtension, out rageStatus obStatus)
        {
            // These three values are gathered across the scan; each must end up set, though
            // outputFilename may instead be built from the directory, or the method fails.
            string outputFilename = null;
            string outputDirectory = null;
            string projectName = null;

            string strConfigurationType = null;

            TextReader textReader = null;
            try
            {
                // The project is scanned as VC project text with the same section and element
                // tracking as VCProjHasConfiguration, plus flags for having found the wanted
                // element, for being past its first Tool line, and for being inside the wanted
                // tool.
                textReader = new StreamReader(projectFilename);

                string textLine = textReader.ReadLine();

                bool foundConfigurationStart = false;
                bool foundProjectConfigurationStart = false;
                bool foundMatchingProjectConfiguration = false;
                bool foundToolStart = false;
                bool foundToolLinkerTool = false;
                while (null != textLine)
                {
                    if (!foundConfigurationStart)
                    {
                        if (textLine.Contains("Configurations"))
                        {
                            foundConfigurationStart = true;
                        }
                        else
                        {
                            // Before the Configurations section the first Name= value is taken as
                            // the project name, so Name="Foo" gives Foo; later Name= lines there
                            // are ignored once it is set.
                            if ((null == projectName) && textLine.Contains("Name="))
                            {
                                string[] lineParts = textLine.Trim().Split(new char[1] {'"'}, StringSplitOptions.RemoveEmptyEntries);
                                if (2 <= lineParts.Length)
                                {
                                    projectName = lineParts[1];
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!foundProjectConfigurationStart)
                        {
                            // Checked before the Configuration test because this closing line also
                            // contains that word; scanning stops here only once all three values
                            // are known.
                            if (textLine.Contains("/Configurations"))
                            {
                                foundConfigurationStart = false;
                                if (null != outputFilename && null != projectName && null != outputDirectory)
                                {
                                    // we have found our match so lets return
                                    break;
                                }
                            }
                            else if (textLine.Contains("Configuration"))
                            {
                                foundProjectConfigurationStart = true;
                            }
                        }
                        else
                        {
                            if (textLine.Contains("</Configuration>"))
                            {
                                // Closing an element clears all per-element flags but keeps
                                // gathered values, so a later element can fill in what is missing;
                                // the scan stops once all three are set.
                                foundProjectConfigurationStart = false;
                                foundMatchingProjectConfiguration = false;
                                foundToolStart = false;
                                foundToolLinkerTool = false;
                                if ((null != outputFilename) && (null != projectName) && (null != outputDirectory))
                                {
                                    // we have found our match so lets return
                                    break;
                                }
                            }
                            else
                            {
                                // Until the wanted element is recognised, each of its lines is
                                // tested for the Name attribute; tool lines fall here too but
                                // their names differ.
                                if ((false == foundMatchingProjectConfiguration) &&
                                    (false == foundToolStart) &&
                                    (false == foundToolLinkerTool))
                                {
                                    // The element is recognised by Name="Debug|Win32" on a line of
                                    // its own, compared exactly, with case.
                                    if (textLine.Contains(string.Format("Name=\"{0}\"", configuration)))
                                    {
                                        foundMatchingProjectConfiguration = true;
                                    }
                                }
                                else
                                {
                                    // After the match and before the first Tool line, the lines
                                    // are the Configuration element's own attributes.
                                    if (!foundToolStart)
                                    {
                                        if (textLine.Contains("<Tool"))
                                        {
                                            // The first Tool line ends the element's own
                                            // attributes, so OutputDirectory and ConfigurationType
                                            // appearing after it are not read.
                                            foundToolStart = true;
                                        }
                                        else
                                        {
                                            if (textLine.Contains("OutputDirectory="))
                                            {
                                                // Splitting on quotes gives OutputDirectory= and the
                                                // value, as in $(SolutionDir)Debug.
                                                string[] lineParts = textLine.Trim().Split(new char[1] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                                                if (2 <= lineParts.Length)
                                                {
                                                    outputDirectory = lineParts[1];
                                                }
                                            }
                                            /* This project type can build a library
							                EXAMPLE:
							                    <Configuration
						                            Name="Debug|Win32"
						                            OutputDirectory="$(SolutionDir)((Debug|Win32))\"
						                            IntermediateDirectory="$(ConfigurationName)"
						                            ConfigurationType="1"
						                            InheritedPropertySheets="$(LibCommonUtil)\rage_Debug.vsprops">
                                                        <tool
		                                                        Name="VCLinkerTool"
		                                                        OutputFile="$(OutDir)/rageUsefulCSharpToolClasses.dll"
		                                                        AdditionalOptions="/OPT:NOWIN98"
		                                                        GenerateDebugInformation="true"
		                                                        SubSystem="2"
		                                                        TargetMachine="1"/>
                                                    </Configuration>*/
                                            else if (textLine.Contains("ConfigurationType="))
                                            {
                                                string[] lineParts = textLine.Trim().Split(new char[1] {'"'}, StringSplitOptions.RemoveEmptyEntries);
                                                if (2 <= lineParts.Length)
                                                {
                                                    // The value picks the extension handed back through
                                                    // outputFilenameExtension, with 3 treated like 4;
                                                    // any other value leaves the caller's default
                                                    // unchanged.
                                                    strConfigurationType = lineParts[1];

                                                    // note:	configurationType = 1 is an exe
                                                    //			configurationType = 2 is a dll
                                                    //			configurationType = 4 is a static lib
                                                    switch (strConfigurationType)
                                                    {
                                                        case "1":
                                                            {
                                                                outputFilenameExtension = ".exe";
                                                                break;
                                                            }
                                                        case "2":
                                                            {
                                                                outputFilenameExtension = ".dll";
                                                                break;
                                                            }
                                                        case "3":
                                                        case "4":
                                                            {
                                                                outputFilenameExtension = ".lib";
                                                                break;
                                                            }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!foundToolLinkerTool)
                                        {
                                            // Inside Tool elements each Name= line decides whether
                                            // this is the wanted tool: VCLinkerTool for
                                            // configurations without 360 in the name, or
                                            // VCX360ImageTool for any configuration.
                                            if (textLine.Contains("Name="))
                                            {
                                                // e.g. Name="VCLinkerTool"
                                                string[] lineParts = textLine.Trim().Split(new char[1] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                                                if ((2 <= lineParts.Length) && 
						                            (((false == configuration.Contains ("360")) && (lineParts[1] == "VCLinkerTool")) || 
						                             (lineParts[1] == "VCX360ImageTool")))
                                                {
                                                    // Only after this flag is set are output file
                                                    // attributes read, so other tools' OutputFile values
                                                    // are not taken.
                                                    foundToolLinkerTool = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (textLine.Contains("</Tool>"))
                                            {
                                                // A closing Tool tag returns to looking for the next
                                                // tool's name.
                                                foundToolStart = false;
                                                foundToolLinkerTool = false;
                                            }
                                            else if (textLine.Contains("OutputFile=") || (configuration.Contains("360") && textLine.Contains("OutputFileName=")))
                                            {
                                                // e.g. OutputFile="$(OutDir)/rageUsefulCSharpToolClasses.dll"
                                                string[] lineParts = textLine.Trim().Split(new char[1] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                                                // OutputFileName= is accepted only for
                                                // configurations containing 360; it does not contain
                                                // the text OutputFile=, so for other configurations
                                                // such lines are ignored.
                                                if (2 <= lineParts.Length)
                                                {
                                                    outputFilename = lineParts[1];
                                                }
					                        }
                                        }
                                    }
				                }
			                }
		                }
                    }
                    textLine = textReader.ReadLine();
                }
                textReader.Close();
            }
            catch (Exception ex)
            {
                // A read failure returns an empty string with the exception message;
                // outputFilenameExtension may already have been changed by then.
                if (null != textReader)
                {
                    textReader.Close();
                    textReader = null;
                }

                obStatus = new rageStatus(ex.Message);
                return string.Empty;
            }

            // Without a linker OutputFile, the name is built from the output directory, the
            // project's base name and the extension: $(SolutionDir)Debug, C:\src\Foo\Foo.vcproj
            // and ConfigurationType 2 give $(SolutionDir)Debug\Foo.dll, and a null extension falls
            // back to .exe.
            if (null == outputFilename)
            {
                if (null != outputDirectory && null != projectFilename)
                {
                    outputFilename = Path.Combine (outputDirectory, Path.GetFileNameWithoutExtension (projectFilename));
                    if (null != outputFilenameExtension)
                    {
                        outputFilename += outputFilenameExtension;
                    }
                    else
                    {
                        outputFilename += ".exe";
                    }
                }
                else
                {
                    obStatus = new rageStatus(string.Format("Unable to determine the output file name for {0}.", BuildLogTitle(solution, projectFilename, configuration, null)));
                    return string.Empty;
                }
            }

            // The project name and output directory are needed to expand $(ProjectName) and
            // $(OutDir) below, so either missing fails with the solution, project and
            // configuration joined into the message.
            if (null == projectName)
            {
                obStatus = new rageStatus(string.Format("Unable to determine the output project name for {0}.", BuildLogTitle(solution, projectFilename, configuration, null)));
                return string.Empty;
            }

            if (null == outputDirectory)
            {
                obStatus = new rageStatus(string.Format("Unable to determine the output directory for {0}.", BuildLogTitle(solution, projectFilename, configuration, null)));
                return string.Empty;
            }
            // The directory is resolved first, passing its own unexpanded text as the $(OutDir)
            // value, so the filename's $(OutDir) below receives the already expanded directory.
            outputDirectory = ResolveEnvironmentVariables(outputDirectory, outputDirectory, projectName, projectFilename, solution, configuration, out obStatus);
            if (false == obStatus.Success())
            {
                return string.Empty;
            }
            // On success obStatus stays as set by this call, which is what the caller receives.
            outputFilename = ResolveEnvironmentVariables(outputFilename, outputDirectory, projectName, projectFilename, solution, configuration, out obStatus);
            if (false == obStatus.Success())
            {
                return string.Empty;
            }

            // Forward slashes become backslashes, doubled separators collapse, and &quot; entities
            // left from the XML are removed.
            outputFilename = outputFilename.Replace ('/', '\\');
            outputFilename = outputFilename.Replace("\\\\", "\\");
            outputFilename = outputFilename.Replace("&quot;", "");

            // this is really hacky and should be removed once we move to full un-batched builds since we don't need to deal with this anymore
            if (outputFilename.Contains("$(ConfigurationName)"))
            {
                // move to the project diretory
                string curdir = Directory.GetCurrentDirectory();
                // The process-wide current directory moves to the project folder so File.Exists on
                // a still-relative path resolves there; it is restored after the probes.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(projectFilename));

                // if the file for the current configuration doesn't exist, then see if we are using an old batch config
                string newConfig = outputFilename.Replace("$(ConfigurationName)", configuration.Replace('|', '_'));
                // Candidates are tried in order: Debug|Win32 gives Debug_Win32, then Debug, then
                // Win32, and the last is taken without checking that it exists.
                if (false == File.Exists(newConfig))
                {
                    int pipeLocation = configuration.IndexOf('|');
                    newConfig = outputFilename.Replace("$(ConfigurationName)", configuration.Substring(0, pipeLocation));
                    if (false == File.Exists(newConfig))
                    {
                        newConfig = outputFilename.Replace("$(ConfigurationName)", configuration.Substring(pipeLocation + 1));
                    }
                }
                outputFilename = newConfig;
                Directory.SetCurrentDirectory(curdir);
            }

            if (outputFilename.Contains("$(PlatformName)"))
            {
                // Any $(PlatformName) still present becomes the part after the pipe, as Win32 from
                // Debug|Win32.
                outputFilename = outputFilename.Replace("$(PlatformName)", GetPlatformName(configuration));
            }

            // Relative results are made absolute against the project's folder; Path.Combine keeps
            // an already rooted path as it is.
            outputFilename = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectFilename), outputFilename));

            // Hack for the PS3 wrapper stuff, we assume that we want to use the out-put self
            if (configuration.ToUpper().Contains("PS3"))
            {
                // see if the self exists, if not just use the elf
                string selfOutputFilename = Path.ChangeExtension(outputFilename, ".self");
                // For configurations containing PS3, a .self file beside the output is preferred
                // when it exists; otherwise the original extension is kept.
                if (File.Exists(selfOutputFilename))
                {
                    outputFilename = selfOutputFilename;
                }
            }

            return outputFilename;
        }

        /// <summary>
        /// Joins the parts with " - ", skipping any later part that is null or empty: ("a.sln",
        /// "a.vcproj", "Debug|Win32", null) gives a.sln - a.vcproj - Debug|Win32.
        /// </summary>
        protected static string BuildLogTitle(string part1, string part2, string part3, string part4)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(part1);

            if (!string.IsNullOrEmpty(part2))
            {
                builder.Append(" - ");
                builder.Append(part2);
            }

            if (!string.IsNullOrEmpty(part3))
            {
                builder.Append(" - ");
                builder.Append(part3);
            }

            if (!string.IsNullOrEmpty(part4))
            {
                builder.Append(" - ");
                builder.Append(part4);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Expands each $(Name) token in text: project-related names come from the arguments,
        /// ConfigurationName is left for the caller, and any other name must be a non-empty
        /// environment variable.
        /// </summary>
        private static string ResolveEnvironmentVariables(string text, string outputDir, string projectName, string projectFilename, string solution, string configuration, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            string resolvedText = text;

            // Matches come from the text as it was on entry, since NextMatch keeps walking the
            // original string; Replace swaps every occurrence, so a repeated token is expanded on
            // its first match, and a token that only appears inside a substituted value is not
            // expanded.
            for (Match match = m_environmentVariableRegex.Match(resolvedText); match.Success; match = match.NextMatch())
            {
                string variable = match.Result("${Variable}");
                switch (variable)
                {
                    case "ConfigurationName":
                        {
                            // do nothing, this is done outside of this function for backwards compat reasons
                            break;
                        }
                    case "OutDir":
                        {
                            resolvedText = resolvedText.Replace("$(OutDir)", outputDir);
                            break;
                        }
                    case "ProjectName":
                        {
                            resolvedText = resolvedText.Replace("$(ProjectName)", projectName);
                            break;
                        }
                    case "ProjectDir":
                        {
                            // The project folder gets a trailing separator, so $(ProjectDir)Debug
                            // joins cleanly onto the folder.
                            resolvedText = resolvedText.Replace("$(ProjectDir)", Path.GetDirectoryName (projectFilename) + Path.DirectorySeparatorChar);
                            break;
                        }
                    case "SolutionDir":
                        {
                            // With C:\src\Foo.sln, $(SolutionDir)Debug becomes C:\src\Debug, the
                            // separator coming from here.
                            resolvedText = resolvedText.Replace("$(SolutionDir)", Path.GetDirectoryName (solution) + Path.DirectorySeparatorChar);
                            break;
                        }
                    case "PlatformName":
                        {
                            resolvedText = resolvedText.Replace("$(PlatformName)", GetPlatformName(configuration));
                            break;
                        }
                    default:
                        {
                            // see if it is an environment variable
                            string resolvedVariable = System.Environment.GetEnvironmentVariable(variable);
                            if (!string.IsNullOrEmpty (resolvedVariable))
                            {
                                // Environment values also get a trailing separator, so $(TOOLS)bin
                                // with TOOLS set to C:\tools becomes C:\tools\bin.
                                resolvedText = resolvedText.Replace("$(" + variable + ")", resolvedVariable + Path.DirectorySeparatorChar);
                            }
                            else
                            {
                                // An unset or empty variable stops expansion and returns an empty
                                // string with a failure status.
                                obStatus = new rageStatus(string.Format("Unable to resolve environment variable '{0}'.", variable));
                                return string.Empty;
                            }
                            break;
                        }
                }
            }

            return resolvedText;
        }

        public static string GetPlatformName(string configuration)
        {
            // Returns the text after the first pipe, as Win32 from Debug|Win32; without a pipe
            // IndexOf gives -1, so the whole string is returned.
            return configuration.Substring(configuration.IndexOf('|') + 1);
        }

        /// <summary>
        /// These upper-case extensions match what DetermineProjectTypeAndFilename produces;
        /// HasConfiguration compares them ignoring case.
        /// </summary>
        private const string m_VCProjExtension = ".VCPROJ";
        private const string m_CSProjExtension = ".CSPROJ";
        private const string m_VDProjExtension = ".VDPROJ";

        /// <summary>
        /// Captures the name between $( and the next closing parenthesis, so $(OutDir)/Foo.dll
        /// yields OutDir.
        /// </summary>
        private static Regex m_environmentVariableRegex = new Regex (@"\$\((?<Variable>[^\)]+)\)", RegexOptions.Compiled);
    }
} // namespace rageUsefulCSharpToolClasses
