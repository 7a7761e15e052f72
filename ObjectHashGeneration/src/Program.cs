/*
 * Applies an XSLT stylesheet to an XML input file and writes the result to an output file,
 * printing success or the exception message to the console.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ObjectHashGeneration
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Expects the input XML, stylesheet and output paths, in that order.
            if (args.Length != 3)
            {
                Console.Out.WriteLine("Tool requires three inputs; input, xsl file, output");
                return;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the input load from fetching external resources.
                doc.XmlResolver = null;
                doc.Load(args[0]);

                XPathNavigator nav = doc.CreateNavigator();

                XslCompiledTransform transform = new XslCompiledTransform();
                // Turns on the document() function and embedded script for the stylesheet.
                XsltSettings settings = new XsltSettings(true, true);
                transform.Load(args[1], settings, new XmlUrlResolver());

                XmlWriter writer = new XmlTextWriter(args[2], null);
                transform.Transform(nav, writer);
                writer.Close();

                Console.Out.WriteLine("Transform successful");
            }
            catch (Exception e)
            {
                // Failures are only printed, so the process still exits normally.
                Console.Out.WriteLine("Error encountered!");
                Console.Out.WriteLine(e.Message);
            }
        }
    }
}
