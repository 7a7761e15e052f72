/*
 * Tests VisualStudioProjectParser by writing a solution and two project files into a fresh temp
 * folder, then resolving project names to a type and path, checking configurations, building
 * output file names and reading platform names. Each call reports through an out or ref
 * rageStatus, and the later calls take the type and path that DetermineProjectTypeAndFilename
 * returned. A second test checks that a missing solution and an unknown macro fail.
 */
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    public class VisualStudioProjectParserTests
    {
        /// <summary>
        /// Project paths are relative to the solution folder and use backslashes; the tests expect
        /// the type to come from each path's extension, upper-cased.
        /// </summary>
        private const string Solution =
            "Microsoft Visual Studio Solution File, Format Version 9.00\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"engine\", \"engine\\engine.vcproj\", \"{11111111-1111-1111-1111-111111111111}\"\n" +
            "EndProject\n" +
            "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"tool\", \"tool\\tool.csproj\", \"{22222222-2222-2222-2222-222222222222}\"\n" +
            "EndProject\n";

        /// <summary>
        /// Release has ConfigurationType 1 and a plain relative OutputDirectory, while Debug has
        /// type 2, macros in OutputDirectory and a linker OutputFile, so the two exercise different
        /// routes to an output name.
        /// </summary>
        private const string VcProject =
            "<VisualStudioProject\n" +
            "\tName=\"engine\"\n" +
            "\t>\n" +
            "\t<Configurations>\n" +
            "\t\t<Configuration\n" +
            "\t\t\tName=\"Release|Win32\"\n" +
            "\t\t\tOutputDirectory=\"out\"\n" +
            "\t\t\tConfigurationType=\"1\"\n" +
            "\t\t\t>\n" +
            "\t\t\t<Tool\n" +
            "\t\t\t\tName=\"VCCLCompilerTool\"\n" +
            "\t\t\t/>\n" +
            "\t\t</Configuration>\n" +
            "\t\t<Configuration\n" +
            "\t\t\tName=\"Debug|Win32\"\n" +
            "\t\t\tOutputDirectory=\"$(SolutionDir)bin\\$(PlatformName)\"\n" +
            "\t\t\tConfigurationType=\"2\"\n" +
            "\t\t\t>\n" +
            "\t\t\t<Tool\n" +
            "\t\t\t\tName=\"VCLinkerTool\"\n" +
            "\t\t\t\tOutputFile=\"$(OutDir)/$(ProjectName)_d.dll\"\n" +
            "\t\t\t/>\n" +
            "\t\t</Configuration>\n" +
            "\t</Configurations>\n" +
            "</VisualStudioProject>\n";

        /// <summary>
        /// Release|x86 comes from the unconditioned defaults and Debug only from the Condition on
        /// the second PropertyGroup.
        /// </summary>
        private const string CsProject =
            "<Project>\n" +
            "  <PropertyGroup>\n" +
            "    <Configuration>Release</Configuration>\n" +
            "    <Platform>x86</Platform>\n" +
            "  </PropertyGroup>\n" +
            "  <PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \">\n" +
            "    <OutputPath>bin\\Debug\\</OutputPath>\n" +
            "  </PropertyGroup>\n" +
            "</Project>\n";

        [Fact]
        public void SolutionProjectsAreFoundAndParsed()
        {
            using (TempFolder temp = new TempFolder())
            {
                string solution = temp.Write("game.sln", Solution);
                string vcproj = temp.Write("engine/engine.vcproj", VcProject);
                temp.Write("tool/tool.csproj", CsProject);
                string projectType, projectFilename;
                rageStatus status;

                VisualStudioProjectParser.DetermineProjectTypeAndFilename(solution, "tool", out projectType, out projectFilename, out status);
                Assert.True(status.Success());
                Assert.Equal(".CSPROJ", projectType);
                Assert.Equal(temp.Path + "/tool/tool.csproj", projectFilename.Replace('\\', '/'));
                // The test expects Debug|Mixed Platforms to be found, although the project names
                // Debug only with AnyCPU.
                Assert.True(VisualStudioProjectParser.HasConfiguration(projectFilename, projectType, "Debug|Mixed Platforms", out status));
                Assert.True(VisualStudioProjectParser.HasConfiguration(projectFilename, projectType, "Release|x86", out status));
                Assert.False(VisualStudioProjectParser.HasConfiguration(projectFilename, projectType, "Final|x86", out status));
                // A configuration that is not found also leaves status failed, not just the result
                // false.
                Assert.False(status.Success());

                VisualStudioProjectParser.DetermineProjectTypeAndFilename(solution, "engine", out projectType, out projectFilename, out status);
                Assert.Equal(".VCPROJ", projectType);
                Assert.True(VisualStudioProjectParser.HasConfiguration(projectFilename, projectType, "Release|Win32", out status));
                // The test expects matching to be case-sensitive, so a lowercase release misses.
                Assert.False(VisualStudioProjectParser.HasConfiguration(projectFilename, projectType, "release|Win32", out status));
                // Passing a project type that does not fit the file gives false and a failed
                // status.
                Assert.False(VisualStudioProjectParser.HasConfiguration(projectFilename, ".VCXPROJ", "Release|Win32", out status));
                Assert.False(status.Success());

                string extension = ".lib";
                // The test expects $(SolutionDir) to become the temp folder, $(PlatformName) Win32
                // and $(ProjectName) engine, giving temp/bin/Win32/engine_d.dll. The ref extension
                // goes in as .lib and comes back as .dll.
                string output = VisualStudioProjectParser.GetOutputFilename(solution, vcproj, "Debug|Win32", ref extension, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal(".dll", extension);
                Assert.Equal(temp.Path + "/bin/Win32/engine_d.dll", output.Replace('\\', '/'));

                extension = ".lib";
                // With no linker OutputFile, the test expects "out" to be taken relative to the
                // engine project folder and type 1 to give engine.exe.
                output = VisualStudioProjectParser.GetOutputFilename(solution, vcproj, "Release|Win32", ref extension, out status);
                Assert.Equal(".exe", extension);
                Assert.Equal(temp.Path + "/engine/out/engine.exe", output.Replace('\\', '/'));

                // The platform is the text after the pipe, spaces kept.
                Assert.Equal("Xbox 360", VisualStudioProjectParser.GetPlatformName("Release|Xbox 360"));
            }
        }

        [Fact]
        public void MissingFilesAndUnknownVariablesFail()
        {
            using (TempFolder temp = new TempFolder())
            {
                string projectType, projectFilename;
                rageStatus status;
                // The solution file does not exist, so only a failed status is checked.
                VisualStudioProjectParser.DetermineProjectTypeAndFilename(temp.Path + "/none.sln", "x", out projectType, out projectFilename, out status);
                Assert.False(status.Success());

                // Putting an unset environment variable where $(SolutionDir) was makes the test
                // expect an empty output name and an error that names the variable.
                string vcproj = temp.Write("e.vcproj", VcProject.Replace("$(SolutionDir)", "$(RAGE_TEST_UNSET_VARIABLE)"));
                string extension = ".lib";
                Assert.Equal("", VisualStudioProjectParser.GetOutputFilename(temp.Path + "/s.sln", vcproj, "Debug|Win32", ref extension, out status));
                Assert.Contains("RAGE_TEST_UNSET_VARIABLE", status.ErrorString);
            }
        }
    }
}
