/*
 * Prints one evaluated project as plain lines: its path, its TargetPath output, then one source
 * line with the full path of each Compile item.
 */
using System;
using Microsoft.Build.Evaluation;

namespace IBM.StaticAnalyzer.DotNetDiscovery.Writers
{
    public class ConsoleWriter
    {
        public void write(Project project)
        {
            Console.WriteLine("project " + project.FullPath);
            Console.WriteLine("output " + project.GetPropertyValue("TargetPath"));

            foreach (ProjectItem item in project.GetItems("Compile"))
            {
                Console.WriteLine("source " + item.GetMetadataValue("FullPath"));
            }
        }
    }
}
