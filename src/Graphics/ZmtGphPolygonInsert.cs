using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Graphics
{
    /// <summary>
    /// The ZmtGphPolygonInsert class ist a graphic for inserting a new polygon.
    /// </summary>
    public class ZmtGphPolygonInsert : GphPolygonInsert
    {
        /// <summary>
        /// Constructor for ZmtGphPolygonInsert.
        /// </summary>
        /// <param name="parent">Das Parent-Objekt.</param>
        /// <param name="observable">The observable plot.</param>
        public ZmtGphPolygonInsert(GphObject parent, ZmtPlot observable)
        {
            this.AssignParent(parent);
            this.Observable = observable;
            this.Tag = observable;
            this.Polygon.BorderDash.Thickness = 2f;

            this.dimensions = new GphDimensionSet(GphPosition.AllFrame);
            this.dimensions.SingleObject = this.Points;
            this.dimensions[GphPosition.MiddleLeft].WithZeroPoint = true;
            this.dimensions[GphPosition.MiddleRight].WithZeroPoint = true;
            this.dimensions.Visibility = GphVisibility.VisibleIfSelected;
        }
        private GphDimensionSet dimensions;
        /// <summary>
        /// The observable plot.
        /// </summary>
        public ZmtPlot Observable { get; private set; }

        /// <summary>
        /// The DoTransformPosition method transforms the position before any edit is activated. On default it returns the identically value.
        /// </summary>
        /// <param name="position">The mouse position.</param>
        /// <param name="applyraster">If true, apply the raster of plot for the returning position.</param>
        /// <returns>The transformed position</returns>
        /// <remarks>
        /// The ApplyRaster is imortant to guarantee the identification of verttices after editing.
        /// </remarks>
        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            // The observable is the plot itself, so the raster comes straight from its project.
            if (applyraster) return position.ApplyRaster(this.Observable.ParentProject.UnitSettings.ScaleRaster);
            else return position;
        }
        /// <summary>
        /// The DoPermitEdit method controls for any editing before it is activated.
        /// </summary>
        /// <returns>It returns true to permit activating, otherwise false.</returns>
        protected override bool DoPermitEdit()
        {
            // Side effect: the insert graphic is selected, and its dimensions shown, only in
            // InsertPolygon mode and deselected in any other mode, before the base decides.
            this.IsSelected = this.Observable.TryFindSomeParent<ZmtProjectContext>(out ZmtProjectContext context) 
                              && context.PlotMode == ZmtPlotMode.InsertPolygon;
            return base.DoPermitEdit();
        }
        /// <summary>
        /// The DoEdited method is called after the user edits the object.
        /// </summary>
        /// <param name="isMoved">If the user has moved the object true, otherwise false.</param>
        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);
            // The whole sequence runs through the work dispatcher in this order: store, clear,
            // deselect, refresh, switch mode.
            WorkDispatcher.GetInstance().Invoke(() =>
            { 
                // Fewer than three points form no polygon and are dropped; the vertices are
                // cleared either way.
                if (this.Points.Count() > 2) this.Observable.AddPolygon(this.Points);
                this.ClearVertices();
                this.IsSelected = false;
                this.Refresh();
                // The mode returns to Move, so the next take edits instead of inserting.
                this.Observable.ParentProject.ProjectContext.PlotMode = ZmtPlotMode.Move;
            });
        }
        /// <summary>
        /// The DoRender method plotes the shape and chylds on an IGphOutput.
        /// </summary>
        /// <param name="output">An IGphOutput to the render.</param>
        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            if (this.IsSelected) this.dimensions.Render(output);
        }
    }
}
