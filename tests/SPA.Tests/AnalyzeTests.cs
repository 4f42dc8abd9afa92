/*
 * Runs the Analyze command-line program in the same process and checks its exit code, its printed
 * lines and the report files it writes for the sample plan. Each test passes four arguments in a
 * fixed order: report name, renderer name, output directory, then input file. Run captures
 * everything Main prints, and the tests search that text for the program's own messages.
 * Console.Out and Console.Error belong to the whole process, which is one more reason the tests
 * must not run side by side.
 */
using System;
using System.IO;
using Xunit;

// The running Microsoft Project and Office stand-ins are single instances the tests share
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPA.Tests
{
    public class AnalyzeTests
    {
        /// <summary>
        /// Both writers are pointed at one StringWriter, so output holds standard output and error
        /// interleaved in the order they were written. The originals are put back in finally even
        /// when Main throws.
        /// </summary>
        private static int Run(out string output, params string[] args)
        {
            TextWriter outWriter = Console.Out, errorWriter = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                return Analyze.Program.Main(args);
            }
            finally
            {
                Console.SetOut(outWriter);
                Console.SetError(errorWriter);
                // This is assigned in finally, so output is set even if Main throws.
                output = writer.ToString();
            }
        }

        private static string Sample
        {
            // The sample is looked up under Data next to the test binaries, so it has to be copied
            // into the build output.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "sample.xml"); }
        }

        [Fact]
        public void Analyze_ScoresTheSampleAndWritesTheWordSimpleList()
        {
            // A fresh GUID-named directory per run means Assert.Single below sees only the file
            // this run wrote. The test never creates the directory itself.
            string outputDirectory = Path.Combine(Path.GetTempPath(), "spa-analyze-" + Guid.NewGuid());

            int exitCode = Run(out string output, "Simple List", "Microsoft Word", outputDirectory, Sample);

            Assert.Equal(0, exitCode);
            Assert.Contains("sample.xml: Tasks Without Assigned Resources = 40 (Red)", output);
            string file = Assert.Single(Directory.GetFiles(outputDirectory));
            Assert.Contains("Output file: " + file, output);
            string document = File.ReadAllText(file);
            // Replace turns the linked row header into plain text, so the row check holds whether
            // or not the name carries its table link.
            Assert.Contains("|Dangling Activities|", document.Replace("[Dangling Activities](#table2)", "Dangling Activities"));
            // This line is reached only when every assertion passed; after a failure the directory
            // is left in the temp folder.
            Directory.Delete(outputDirectory, true);
        }

        [Fact]
        public void Analyze_SavesTheHardConstraintsReportOfEachFile()
        {
            string outputDirectory = Path.Combine(Path.GetTempPath(), "spa-analyze-" + Guid.NewGuid());

            Assert.Equal(0, Run(out string output, "Hard Constraints Report", "Microsoft Word", outputDirectory, Sample));

            // The file name is built from the report name, " - ", the input file name without its
            // extension, and ".doc" for the Word renderer.
            string file = Path.Combine(outputDirectory, "Hard Constraints Report - sample.doc");
            Assert.Contains("Output file: " + file, output);
            Assert.Contains("|Release|7|7|", File.ReadAllText(file));
            Directory.Delete(outputDirectory, true);
        }

        [Fact]
        public void Analyze_FailsWithTheProgramsOwnErrors()
        {
            // These runs are all expected to fail, so they share the temp folder itself and no
            // cleanup follows.
            string outputDirectory = Path.GetTempPath();

            Assert.Equal(1, Run(out string output, "No Such Report", "Microsoft Word", outputDirectory, Sample));
            Assert.Contains("Unknown report: No Such Report", output);
            Assert.Equal(1, Run(out output, "Simple List", "No Such Renderer", outputDirectory, Sample));
            Assert.Contains("Unknown renderer: No Such Renderer", output);
            // For a missing input file the message only has to name the file.
            Assert.Equal(1, Run(out output, "Simple List", "Excel", outputDirectory, Path.Combine(outputDirectory, "missing.xml")));
            Assert.Contains("missing.xml", output);
            // A renderer name that Main knows but refuses to run here still gives exit code 1 and
            // the program's own message.
            Assert.Equal(1, Run(out output, "Simple List", "HTML/Web", outputDirectory, Sample));
            Assert.Contains("HTML/Web cannot run here", output);
        }
    }
}
