/*
 * Runs the ObjectHashGeneration program inside the test process and checks what it prints and
 * writes. One test covers a successful XSLT transform of an input file; the other covers the
 * messages for a missing input and a wrong argument count.
 */
using System;
using System.IO;
using System.Reflection;
using Tests.Rage;
using Xunit;

namespace Tests.ObjectHashGeneration
{
    public class ProgramTests
    {
        /// <summary>
        /// Invokes the assembly's entry point with the arguments wrapped as its single parameter,
        /// capturing Console.Out meanwhile. The finally restores the real writer even when the
        /// entry point throws, so later tests still print normally.
        /// </summary>
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("ObjectHashGeneration").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Turns each Object element under Objects into a Hash element carrying its name attribute.
        /// </summary>
        private const string Style = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:template match='/Objects'><Hashes><xsl:for-each select='Object'><Hash name='{@name}'/></xsl:for-each></Hashes></xsl:template>
</xsl:stylesheet>";

        [Fact]
        public void TransformsTheInputWithTheStylesheet()
        {
            string input = ProjectSettingsTests.WriteTemp("<Objects><Object name='A'/><Object name='B'/></Objects>");
            string style = ProjectSettingsTests.WriteTemp(Style, ".xsl");
            string output = Path.ChangeExtension(input, ".out.xml");

            Assert.Contains("Transform successful", Run(input, style, output));
            // The output file is compared exactly: no XML declaration, double quotes, and a space
            // before each self-closing slash.
            Assert.Equal("<Hashes><Hash name=\"A\" /><Hash name=\"B\" /></Hashes>", File.ReadAllText(output));
        }

        [Fact]
        public void ReportsAMissingInputAndWrongArguments()
        {
            string style = ProjectSettingsTests.WriteTemp(Style, ".xsl");

            Assert.Contains("Error encountered!", Run(Path.Combine(Path.GetTempPath(), "missing.xml"), style, "out.xml"));
            Assert.Contains("requires three inputs", Run("only one"));
        }
    }
}
