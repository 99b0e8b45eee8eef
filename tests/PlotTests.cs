/*
 * Drives the plot page as a user does: modes, drawing polygons snapped to the raster, selecting,
 * dragging whole polygons or single vertices, context menus, editing vertices, ordering objects,
 * layers, and undo and redo. Every test begins with a new document and draws through clicks. The
 * assertions read both the model and the window's printed drawing.
 */
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;
using Xunit;

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>Drawing, selecting, moving and arranging polygons and layers, undo and redo.</summary>
    public class PlotTests : ZmtTestBase
    {
        /// <summary>
        /// Each test starts with a new, empty document.
        /// </summary>
        public PlotTests() { Do("CmdDocumentNew"); }

        /// <summary>
        /// Formats the points as "x;y" pairs separated by spaces, for comparing with expected text.
        /// </summary>
        static string Points(ZmtPlotObject o) => string.Join(" ", o.Points);

        [Fact]
        public void PlotModeCommandsSetTheModeAndAreCheckedByIt()
        {
            // The mode command and the plots page are both listed as checked.
            Assert.Contains("checked: CmdNavigateToPlots CmdPlotModeInsertPolygon", Do("CmdPlotModeInsertPolygon"));
            Assert.Equal(ZmtPlotMode.InsertPolygon, Current.PlotMode);
            Do("CmdPlotModeNone");
            Assert.Equal(ZmtPlotMode.None, Current.PlotMode);
        }

        [Fact]
        public void ClicksDrawAPolygonSnappedToTheRasterAndClosingItAddsIt()
        {
            // With a raster of 10, the clicks 1;2, 21;3 and 19;12 snap to 0;0, 20;0 and 20;10.
            Assert.Contains("inserting polygon 0;0 20;0 20;10", DrawPolygonOpen(1, 2, 21, 3, 19, 12));
            // Clicking at 1;1 snaps to the first point, which closes the polygon, adds it and
            // switches to Move mode.
            string window = Do("click 1 1");

            var polygon = (ZmtPlotPolygon)Plot.Objects.Single();
            Assert.Equal("Polygon 1", polygon.Name);
            Assert.Equal("0;0 20;0 20;10", Points(polygon));
            Assert.Equal(ZmtPlotMode.Move, Current.PlotMode);
            Assert.Contains("Name=Polygon 1", window);
            Assert.Contains("polygon 0;0 20;0 20;10", window);
            Assert.DoesNotContain("inserting", window);
        }

        /// <summary>
        /// Clicks every point without closing the polygon and returns what the last click printed.
        /// </summary>
        string DrawPolygonOpen(params int[] xy)
        {
            Do("CmdPlotModeInsertPolygon");
            for (int i = 0; i < xy.Length - 2; i += 2) Do($"click {xy[i]} {xy[i + 1]}");
            return Do($"click {xy[xy.Length - 2]} {xy[xy.Length - 1]}");
        }

        [Fact]
        public void APolygonOfFewerThanThreePointsIsNotAdded()
        {
            // Closing after two points adds nothing, but the mode still changes to Move.
            DrawPolygon(0, 0, 20, 0);
            Assert.Empty(Plot.Objects);
            Assert.Equal(ZmtPlotMode.Move, Current.PlotMode);
        }

        [Fact]
        public void ClickingSelectsAPolygonAndEmptySpaceUnselects()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10);
            DrawPolygon(40, 0, 60, 0, 60, 10);
            Do("click 15 3");
            Assert.Same(Plot.Objects.First(), Current.Selected.SelectSingle<ZmtPlotObject>());
            // Clicking the selected polygon again keeps it selected.
            Assert.Contains("SelectedObject=Objects/1", Do("click 15 3"));
            Do("click 90 90");
            Assert.Null(Current.Selected.SelectSingle<ZmtPlotObject>());
        }

        [Fact]
        public void DraggingMovesAPolygonOrOneVertexInMoveModeOnly()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10);
            var polygon = Plot.Objects.Single();
            // In None mode, a drag leaves the polygon where it was.
            Do("CmdPlotModeNone", "press 10 3", "move 30 23", "release 30 23");
            Assert.Equal("0;0 20;0 20;10", Points(polygon));

            // The drag from 10;3 to 31;22 is 21;19, which snaps to 20;20, and the intermediate
            // move does not count.
            string window = Do("CmdPlotModeMove", "press 10 3", "move 20 13", "release 31 22");
            Assert.Equal("20;20 40;20 40;30", Points(polygon));
            Assert.Contains("polygon 20;20 40;20 40;30", window);

            // Pressing on the vertex 40;30 moves only that vertex.
            Do("press 40 30", "release 50 40");
            Assert.Equal("20;20 40;20 50;40", Points(polygon));
        }

        [Fact]
        public void RightClickListsThePolygonOrTheVertexCommands()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10);
            string polygon = Do("rclick 15 3");
            Assert.Contains("context command CmdPlotObjectDelete", polygon);
            // Bring to front is not offered because the only polygon is already at the front.
            Assert.Contains("context command CmdPlotObjectBringToFront (not available)", polygon);
            Assert.DoesNotContain("CmdDelete", polygon);
            string vertex = Do("rclick 20 10");
            Assert.Contains("context command CmdPlotPolygonVertexNew", vertex);
            // The vertex cannot be deleted from a triangle.
            Assert.Contains("context command CmdPlotPolygonVertexDelete (not available)", vertex);
        }

        [Fact]
        public void AVertexIsInsertedAtTheMidpointAndDeletedDownToThree()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10);
            var polygon = Plot.Objects.Single();
            // The new vertex goes after the selected 20;0, at the midpoint 20;5 between it and
            // 20;10.
            Do("click 20 0", "CmdPlotPolygonVertexNew");
            Assert.Equal("0;0 20;0 20;5 20;10", Points(polygon));
            Do("click 20 5", "CmdPlotPolygonVertexDelete");
            Assert.Equal("0;0 20;0 20;10", Points(polygon));
            Assert.Contains("CmdPlotPolygonVertexDelete is not available now.", Do("click 20 10", "CmdPlotPolygonVertexDelete"));
        }

        [Fact]
        public void DeleteRemovesTheSelectedVertexWhereItCanElseTheObject()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10, 0, 10);
            var polygon = Plot.Objects.Single();
            // With a vertex selected, Delete removes it while the polygon has more than three
            // points, and removes the whole polygon once it has three.
            Do("click 0 10", "CmdDelete");
            Assert.Equal("0;0 20;0 20;10", Points(polygon));
            Do("click 20 10", "CmdDelete");
            Assert.Empty(Plot.Objects);
            Assert.DoesNotContain("polygon 0;0", Do("CmdPlotObjectDelete"));

            DrawPolygon(0, 0, 20, 0, 20, 10, 0, 10);
            DrawPolygon(40, 0, 60, 0, 60, 10);
            polygon = Plot.Objects.First();
            Do("click 0 10");
            // Even with the second polygon passed to Select, Delete takes only the selected
            // vertex, and both polygons remain.
            Current.Select(Plot.Objects.Last(), false);
            Do("CmdDelete");
            Assert.Equal("0;0 20;0 20;10", Points(polygon));
            Assert.Equal(2, Plot.Objects.Count());
        }

        [Fact]
        public void BringToFrontAndBackReorderTheObjectsAndTheDrawing()
        {
            DrawPolygon(0, 0, 20, 0, 20, 10);
            DrawPolygon(40, 0, 60, 0, 60, 10);
            DrawPolygon(70, 0, 90, 0, 90, 10);
            Do("click 15 3");
            // The first drawn polygon is at the front, so it cannot be brought further forward.
            Assert.Contains("CmdPlotObjectBringToFront is not available now.", Do("CmdPlotObjectBringToFront"));
            string window = Do("CmdPlotObjectBringToBack");
            // Sending Polygon 1 to the back moves it to the end and renumbers the positions from
            // 1.
            Assert.Equal(new[] { "Polygon 2", "Polygon 3", "Polygon 1" }, Plot.Objects.Select(o => o.Name));
            Assert.Equal(new[] { 1, 2, 3 }, Plot.Objects.Select(o => o.Position));
            // The back polygon is printed first, before Polygon 3.
            Assert.True(window.IndexOf("polygon 0;0") < window.IndexOf("polygon 70;0"), "the back is drawn first");
            Assert.Contains("CmdPlotObjectBringToBack is not available now.", Do("CmdPlotObjectBringToBack"));
            Do("CmdPlotObjectBringToFront");
            Assert.Equal("Polygon 1", Plot.Objects.First().Name);
        }

        [Fact]
        public void LayersAreAddedAndSelectedAndTheLastOneStays()
        {
            Do("CmdPlotLayerNew");
            var layers = Plot.Layers.ToList();
            Assert.Equal(2, layers.Count);
            Assert.True(Current.Selected.Contains(layers[1]));
            Assert.False(Current.Selected.Contains(layers[0]));
            // Deleting the selected new layer selects the remaining one, and the last layer cannot
            // be deleted.
            Assert.Contains("SelectedLayer=Layers/1", Do("CmdPlotLayerDelete"));
            Assert.Same(layers[0], Plot.Layers.Single());
            Assert.Contains("CmdPlotLayerDelete is not available now.", Do("CmdPlotLayerDelete"));
        }

        [Fact]
        public void UndoAndRedoEachEditOneStepPerAction()
        {
            Assert.Contains("CmdUndo is not available now.", Do("CmdUndo"));
            DrawPolygon(0, 0, 20, 0, 20, 10);
            var polygon = Plot.Objects.Single();
            // A drag with two moves is one undo step, so three undos take back the delete, the
            // move and the drawing in turn.
            Do("press 10 3", "move 20 3", "move 30 3", "release 30 3");
            Do("CmdPlotObjectDelete");

            Assert.Contains("polygon 20;0 40;0 40;10", Do("CmdUndo"));
            Assert.Same(polygon, Plot.Objects.Single());
            Do("CmdUndo");
            Assert.Equal("0;0 20;0 20;10", Points(polygon));
            Do("CmdUndo");
            Assert.Empty(Plot.Objects);
            Assert.Contains("CmdUndo is not available now.", Do("CmdUndo"));

            // Two redos redraw the polygon and move it again, and the third redoes the delete.
            Do("CmdRedo", "CmdRedo");
            Assert.Equal("20;0 40;0 40;10", Points(Plot.Objects.Single()));
            Assert.Contains("polygon 20;0 40;0 40;10", Do("CmdPlotModeMove"));
            Do("CmdRedo");
            Assert.Contains("CmdRedo is not available now.", Do("CmdRedo"));
        }
    }
}
