// Stand-in for the metadata compiler (the project settings' MetadataCompilerPath), as Rave's
// build manager runs it:
//   MetadataCompiler -code -type TYPE -output FOLDER definitions.xml ...
//       writes FOLDER/TYPE.h naming the object types (TypeDefinition names) of the files
//   MetadataCompiler -data -type TYPE -platform TAG -output FOLDER bank.xml ...
//       writes FOLDER/TYPE.dat naming the banks (file names without extension)
// It prints a line for each file it reads and for the file it writes, then "Succeeded"; a file
// it cannot read, or wrong arguments, print an "Error:" line and give exit code 1. Nothing is
// really compiled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MetadataCompilerStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-code" || args[i] == "-data")
                {
                    options["mode"] = args[i];
                }
                else if (args[i].StartsWith("-") && i + 1 < args.Length)
                {
                    options[args[i]] = args[++i];
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            if (!options.ContainsKey("mode") || !options.ContainsKey("-type") || !options.ContainsKey("-output"))
            {
                Console.WriteLine("Error: usage: MetadataCompiler -code|-data -type TYPE [-platform TAG] -output FOLDER files...");
                return 1;
            }

            bool code = options["mode"] == "-code";
            string type = options["-type"];
            Console.WriteLine("Compiling the " + (code ? "code" : "data") + " of " + type
                              + (options.ContainsKey("-platform") ? " for " + options["-platform"] : string.Empty));
            var lines = new List<string>();
            try
            {
                foreach (string file in files)
                {
                    Console.WriteLine("Reading " + file);
                    if (code)
                    {
                        lines.AddRange(XDocument.Load(file).Root.Elements("TypeDefinition").Select(definition => (string)definition.Attribute("name")));
                    }
                    else
                    {
                        XDocument.Load(file);
                        lines.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
                Directory.CreateDirectory(options["-output"]);
                string output = Path.Combine(options["-output"], type + (code ? ".h" : ".dat"));
                File.WriteAllLines(output, lines);
                Console.WriteLine("Wrote " + output);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }
            Console.WriteLine("Succeeded");
            return 0;
        }
    }
}
