/*
 * Moves between the plot page and the print preview, which is built from a template file. The
 * tests check which navigation commands are available and checked on each page, that a missing
 * template is reported, and that a page can be closed with its button. They also check that Apply
 * is only offered while a project is open and leaves it unchanged. Every test starts from a new
 * document holding one triangle.
 */
using AlveFen.Product.Zonemeter.Controller;
using Xunit;

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>Navigating between the plot page and the print preview, closing a page, apply.</summary>
    public class NavigationTests : ZmtTestBase
    {
        public NavigationTests()
        {
            Do("CmdDocumentNew");
            // The right triangle has an area of 20×10/2 = 100, which the preview lists.
            DrawPolygon(0, 0, 20, 0, 20, 10);
        }

        [Fact]
        public void PrintShowsThePreviewPageFromItsTemplate()
        {
            string window = Do("CmdDocumentPrint");
            Assert.Contains("ZmtPrintViewModel: PrintDataContext=Pages/1, TemplateFileName=Output/Default.xaml", window);
            Assert.Contains("  |     Polygon 1 0;0 20;0 20;10", window);
            Assert.Contains("  |       Polygon 1 Area 100.00 Meter²", window);
            Assert.Contains("checked: CmdNavigateToPrintPreview", window);
        }

        [Fact]
        public void WithoutItsTemplateThePreviewCannotBeShown()
        {
            Do("CmdNavigateToPrintPreview");
            // Once the shell is attached again, the preview's template is pointed at a missing
            // file, so the next redraw reports that the page cannot be shown.
            Shell.Attach(Main, Main.Commands);
            ((dynamic)Main.GetChildren("Pages")[0]).Navigation.Current.AsDynamic.TemplateFileName = "Output/Missing.xaml";
            Assert.Contains("the page cannot be shown:", Do("CmdPlotModeMove"));
        }

        [Fact]
        public void NavigateCommandsGoBackAndToThePlotsAndAreCheckedByThePage()
        {
            // From the plot page there is nothing to go back to, and that page is already the
            // current one.
            Assert.Contains("CmdNavigateBack is not available now.", Do("CmdNavigateBack"));
            Assert.Contains("CmdNavigateToPlots is not available now.", Do("CmdNavigateToPlots"));
            Do("CmdNavigateToPrintPreview");
            Assert.Contains("CmdNavigateToPrintPreview is not available now.", Do("CmdNavigateToPrintPreview"));
            string window = Do("CmdNavigateBack");
            Assert.Contains("checked: CmdNavigateToPlots", window);
            Assert.Contains("ZmtPlotViewModel:", window);
            Do("CmdNavigateToPrintPreview");
            Assert.Contains("ZmtPlotViewModel:", Do("CmdNavigateToPlots"));
        }

        [Fact]
        public void TheCloseButtonClosesThePageItTargets()
        {
            // The command is not offered, but the window's close action closes the page after the
            // "no" answer.
            Assert.Contains("CmdPageClose is not available now.", Do("CmdPageClose"));
            Answer("no\n");
            Do("close");
            Assert.Empty(ZmtProjectContext.ProjectContexts);
        }

        [Fact]
        public void ApplyIsOfferedWithAProjectAndChangesNothing()
        {
            // Snapshots of the project taken before and after Apply must compare as equal.
            var before = new AlveFen.FFrx.Common.Snapshot(new[] { Current.Project });
            Do("CmdApply");
            Assert.True(before.SameAs(new AlveFen.FFrx.Common.Snapshot(new[] { Current.Project })));
            Answer("no\n");
            Do("CmdDocumentClose");
            Assert.Contains("CmdApply is not available now.", Do("CmdApply"));
        }
    }
}
