/*
 * Tests the Scorecard renderer on an in-memory report that has one criterion scored 10 percent for
 * each file. Found by id and initialised with its default settings, it must give one display-only
 * output per file, in file order. With no items it must fail with a set message.
 */
using System.Collections.Generic;
using System.Linq;
using Renderers;
using SPACommon;
using SPACommon.Objects;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    public class ScorecardTests
    {
        private static ReportOutput Output(params string[] files)
        {
            // Each file becomes a project key under the set "Set".
            ReportOutput output = new ReportOutput() { ReportName = "Scorecard", ProjectKeys = files.Select(f => new ExtractedTaskInformation() { ProjectSet = "Set", FileName = f }).ToList() };
            ReportOutputItem item = new ReportOutputItem() { Criteria = new Criteria() { Name = "Dangling Activities" }, Score = new SerializableDictionary<ExtractedTaskInformation, Score>() };
            foreach (ExtractedTaskInformation key in output.ProjectKeys)
            {
                // Each key gets its own Score object.
                item.Score[key] = new Score() { Percent = 10 };
            }
            output.OutputItems.Add(item);
            return output;
        }

        [Fact]
        public void ScorecardRenderer_FoundById_GivesOneDisplayPerFile()
        {
            IOutputRenderer renderer = OutputRendererPluginManager.Instance.GetOutputRenderer("{7E77349D-E33D-4458-9736-63CA183E5F8F}");
            Assert.NotNull(renderer);
            // The default settings are asked for under a second id, separate from the renderer's
            // own.
            Assert.True(renderer.Initialize(renderer.GetDefaultSettings("{CEC25E60-6D04-49c1-B167-18C2A7500731}")));

            Assert.True(renderer.RenderOutput(Output("/a/One.xml", "/a/Two.xml"), null));

            // Outputs follow the order of ProjectKeys.
            Assert.Equal(new[] { "/a/One.xml", "/a/Two.xml" }, renderer.FinalOutputs.Select(o => o.InputName));
            // Each output is shown on screen and none writes a file.
            Assert.All(renderer.FinalOutputs, o => Assert.True(o.HasOutputDisplay && !o.HasOutputFile));
        }

        [Fact]
        public void ScorecardRenderer_NoItems_Fails()
        {
            ScorecardRenderer renderer = new ScorecardRenderer();
            ReportOutput output = Output("/a/One.xml");
            // The project key stays but there is nothing to render.
            output.OutputItems.Clear();

            Assert.False(renderer.RenderOutput(output, null));
            Assert.Equal("No report items to generate", renderer.LastError);
        }
    }
}
