using System.IO;
using System.Linq;
using AlveFen.Common.Shell;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;
using Xunit;

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>The start, new projects, closing and exit.</summary>
    public class ProjectTests : ZmtTestBase
    {
        [Fact]
        public void StartShowsAnEmptyWindowAndHelpListsActionsAndCommands()
        {
            string window = Do("help");
            Assert.DoesNotContain("page 1", window);
            Assert.Contains("press X Y", window);
            Assert.Contains("Project: CmdDocumentNew CmdDocumentOpen", window);
            Assert.Contains("CalculationStep: CmdCalculationStepNew CmdCalculationStepDelete", window);
        }

        [Fact]
        public void TwoNewProjectsEachHaveAPlotWithOneSelectedLayerAndTheSecondIsCurrent()
        {
            Do("CmdDocumentNew");
            string first = Current.FileName;
            string window = Do("CmdDocumentNew");

            Assert.Equal(2, ZmtProjectContext.ProjectContexts.Count());
            // The name is "new " followed by a number, and each new project takes the next number.
            Assert.Matches(@"new \d+", first);
            Assert.Contains($"page 1: {first}", window);
            Assert.Contains("page 2 (current): new " + (int.Parse(first.Substring(4)) + 1), window);
            foreach (var ct in ZmtProjectContext.ProjectContexts)
            {
                var plot = ct.Project.Plots.Single();
                Assert.Empty(plot.Objects);
                Assert.True(ct.Selected.Contains(plot.Layers.Single()));
            }
            Assert.Contains("ZmtPlotViewModel:", window);
            Assert.Contains("SelectedLayer=Layers/1", window);
        }

        [Fact]
        public void CloseAsksToSaveNoClosesCancelKeepsAndYesIsRefusedByTheLicence()
        {
            Do("CmdDocumentNew");
            string name = Current.FileName;
            // The answers are read in turn by the three closes: cancel keeps the project, yes is
            // refused by the licence, no closes it.
            Answer("cancel\nyes\nno\n");

            string window = Do("CmdDocumentClose");
            Assert.Contains($"? Save document: Save the changes of {name}? [yes/no/cancel]", window);
            Assert.Contains("(current): " + name, window);

            window = Do("CmdDocumentClose");
            Assert.Contains("! This feature is not available in the evaluation version.", window);
            Assert.Contains("(current): " + name, window);

            window = Do("CmdDocumentClose");
            Assert.Empty(ZmtProjectContext.ProjectContexts);
            // Only the last drawing of the window, from its final "==", is checked. Earlier
            // drawings in the same output still list the page.
            Assert.DoesNotContain("page 1", window.Substring(window.LastIndexOf("==")));
        }

        [Fact]
        public void NewOrOpenInAChangedProjectKeepsItWhenTheSaveQuestionIsCancelled()
        {
            Do("CmdDocumentNew");
            var project = Current.Project;
            // Both New and OpenFromFile ask once and are cancelled, so the project stays current
            // and the question appears twice. Without a Do, the whole output is counted.
            Answer("cancel\ncancel\n");
            Current.New();
            Current.OpenFromFile(Path.GetFullPath("Data/sample.zmp"));
            Assert.Same(project, Current.Project);
            Assert.Equal(2, Output.ToString().Split("? Save document").Length - 1);
        }

        [Fact]
        public void CloseAllIsOfferedWithMoreThanOneProjectAndAsksForEach()
        {
            Do("CmdDocumentNew");
            // Closing all is offered only when more than one project is open.
            Assert.Contains("CmdDocumentCloseAll is not available now.", Do("CmdDocumentCloseAll"));
            Do("CmdDocumentNew");
            Answer("no\nno\n");

            string window = Do("CmdDocumentCloseAll");
            Assert.Equal(2, window.Split("? Save document").Length - 1);
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void ClosingTheCurrentProjectMakesAnotherOneCurrent()
        {
            Do("CmdDocumentNew");
            string first = Current.FileName;
            Do("CmdDocumentNew");
            Answer("no\n");
            Do("CmdDocumentClose");
            Assert.Equal(first, Current.FileName);
        }

        [Fact]
        public void ExitAsksForEachProjectShutsDownAndEnds()
        {
            Do("CmdDocumentNew");
            // Cancel stops the exit; the answer no lets the second exit close the project and end.
            Answer("cancel\nno\n");
            Do("CmdExit");
            Assert.False(Shell.Exited);
            Assert.Single(ZmtProjectContext.ProjectContexts);

            string window = Do("CmdExit");
            Assert.True(Shell.Exited);
            Assert.Contains("ZONEmeter ends.", window);
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void EndOfInputExits()
        {
            Do("CmdDocumentNew");
            // This shell runs one action and then reaches the end of its input, which ends the
            // program and closes every project.
            var shell = new ShellWindow(new StringReader("CmdPlotModeMove\n"), Output);
            App.UIMediator = shell;
            shell.Run(Main, Main.Commands);
            Assert.True(shell.Exited);
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void ACommandThatCannotExecuteIsReportedAndNotRun()
        {
            Assert.Contains("! CmdDocumentClose is not available now.", Do("CmdDocumentClose"));
            Assert.Contains("unknown action", Do("CmdNoSuchThing"));
        }

        [Fact]
        public void InitValuesAndTheNameExpressionAreApplied()
        {
            Do("CmdDocumentNew");
            var settings = Current.Project.UnitSettings;
            // The initial values: scale 1:50, size 10, raster 10.
            Assert.Equal((1, 50, 10, 10d), (settings.ScaleDividend, settings.ScaleDivisor, settings.ScaleSize, settings.ScaleRaster));
            DrawPolygon(0, 0, 20, 0, 20, 10);
            DrawPolygon(30, 0, 50, 0, 50, 20);
            Assert.Equal(new[] { "Polygon 1", "Polygon 2" }, Plot.Objects.Select(o => o.Name));
        }

        [Fact]
        public void ObserversHearOnlyOfVisibleObjectsAndDeletingHidesTheTree()
        {
            Do("CmdDocumentNew");
            DrawPolygon(0, 0, 20, 0, 20, 10);
            var polygon = (ZmtPlotPolygon)Plot.Objects.Single();
            Assert.True(polygon.Vertexes.All(Current.Visible.Contains));
            // Line ends are made uniform before matching.
            Assert.Contains("Objects:\n    1. ", Do("CmdPlotModeMove").Replace("\r", ""));

            Do("CmdPlotObjectDelete");
            Assert.False(Current.Visible.Contains(polygon));
            Assert.DoesNotContain(polygon.Vertexes, Current.Visible.Contains);
            Assert.False(Current.Selected.Contains(polygon));
            Assert.DoesNotContain("polygon 0;0", Do("CmdPlotModeMove"));
        }

        [Fact]
        public void SelectingIsExclusivePerTypeUnlessAskedOtherwise()
        {
            Do("CmdDocumentNew");
            DrawPolygon(0, 0, 20, 0, 20, 10);
            DrawPolygon(30, 0, 50, 0, 50, 20);
            var objects = Plot.Objects.ToList();
            Do("click 10 2");
            Assert.True(Current.Selected.Contains(objects[0]));
            Assert.False(Current.Selected.Contains(objects[1]));
            // Selecting an object replaces the selected object but keeps two of the layer's
            // calculations selected.
            Do("select Objects 2");
            Assert.False(Current.Selected.Contains(objects[0]));
            Assert.Equal(2, Plot.Layers.Single().Calculations.Count(Current.Selected.Contains));
        }
    }
}
