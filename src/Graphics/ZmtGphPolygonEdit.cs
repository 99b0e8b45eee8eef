using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Zonemeter.Model;
using AlveFen.Product.Zonemeter.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Graphics
{
    /// <summary>
    /// The ZmtGphPolygonEdit class is a graphic for editing a polygon.
    /// </summary>
    public class ZmtGphPolygonEdit : GphPolygonEdit
    {
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="observable">a polygon of the plot</param>
        public ZmtGphPolygonEdit(ZmtPlotPolygon observable) : base(observable.Points)
        {
            this.Observable = observable;
            // The tag is the model polygon, so the plot graphic can find this graphic and sort it
            // by the polygon's Position.
            this.Tag = observable;
            this.Polygon.BorderDash.Thickness = 2f;
            // All polygon edits share one selection group, the type name.
            this.SelectionGroup = this.GetType().Name;

            this.dimensions = new GphDimensionSet(GphPosition.AllFrame);
            this.dimensions.SingleObject = this.Points;
            this.dimensions[GphPosition.MiddleLeft].WithZeroPoint = true;
            this.dimensions[GphPosition.MiddleRight].WithZeroPoint = true;
            // The dimensions appear only while the polygon is selected; DoRender checks IsSelected
            // as well.
            this.dimensions.Visibility = GphVisibility.VisibleIfSelected;

            this.caption = new GphText();
            this.caption.HorizontalAlignment = GphTextHorizontalAlignment.Center;
            this.caption.VerticalAlignment = GphTextVerticalAlignment.Center;

            // The caption must exist before this call, because Update writes its text and origin.
            this.Update();
        }
        private GphDimensionSet dimensions;
        private GphText caption;

        /// <summary>
        /// The observable polygon of the graphic.
        /// </summary>
        public ZmtPlotPolygon Observable { get; private set; }

        /// <summary>
        /// The Commands are displayed when the right mouse button is clicked while the object is selected.
        /// <example> For example:<br/><code>
        /// get { return MainViewModel.GetInstance().Commands["TestCommand"].AsSingle(); }</code></example>
        /// </summary>
        public override IEnumerable<MvcCommand> Commands
        {
            // Only visible commands are offered.
            get { return ZmtMainViewModel.GetInstance().Commands["PlotObject"].Where(c => c.IsVisible); }
        }

        /// <summary>
        /// Updates the graphical shape for the observable object.
        /// </summary>
        public void Update()
        {
            this.Points = this.Observable.Points;
            this.caption.Text = this.Observable.Name;
            // The origin is computed from the points just assigned, so it must follow the
            // assignment.
            this.caption.Origin = this.Points.GetCentroid();
        }

        /// <summary>
        /// The ChildCommands method returns the available MvcCommands of a child object under the right mouse position.
        /// </summary>
        /// <param name="child">The GphObject under the right mouse position.</param>
        /// <returns>The IEnumerable of all available MvcCommands or null.</returns>
        public override IEnumerable<MvcCommand> ChildCommands(GphObject child)
        {
            // Vertices get the vertex commands, edges get none (null), and other children fall
            // back to the base.
            if (this.Vertices.Contains(child)) return ZmtMainViewModel.GetInstance().Commands["PlotPolygonVertex"].Where(c => c.IsVisible);
            else if(this.Edges.Contains(child)) return null;
            else return base.ChildCommands(child);
        }
        /// <summary>
        /// The DoSelectionChanged method calls after the selecten state has changed.
        /// </summary>
        protected override void DoSelectionChanged()
        {
            base.DoSelectionChanged();
            // The polygon's selection is pushed to the MVC context; any vertex selection is then
            // cleared both in the context and in the graphic, and edge selection too.
            this.Observable.MvcContext.UpdateSelection(this.Observable, this.IsSelected, true);
            this.Observable.MvcContext.UnSelectAll(typeof(ZmtPlotPolygonVertex));
            this.Vertices.UnSelectChildren();
            this.Edges.UnSelectChildren();
        }

        /// <summary>
        /// The DoChildSelectionChanged method calls after the selection state of a child has changed.
        /// </summary>
        /// <param name="child">The child whose selection-state has changed.</param>
        protected override void DoChildSelectionChanged(GphObject child)
        {
            base.DoChildSelectionChanged(child);
            var anchor = this.Vertices.Contains(child) && child.IsSelected ? child as GphAnchorEdit : null;
            // The model vertex is found by exact equality of its point with the anchor centroid;
            // the raster in DoTransformPosition keeps both equal after editing. With no match, the
            // vertex selection is cleared.
            var vertex = anchor != null ? this.Observable.Vertexes.Where(e => e.Point == anchor.Anchor.Centroid).FirstOrDefault() : null;
            if (vertex != null) this.Observable.MvcContext.UpdateSelection(vertex, true, true);
            else
            {
                this.Observable.MvcContext.UnSelectAll(typeof(ZmtPlotPolygonVertex));
                this.Vertices.UnSelectChildren();
            }
            // Selecting a vertex clears the edge selection, so vertices and edges are never
            // selected together.
            if (this.Vertices.Contains(child) && child.IsSelected) this.Edges.UnSelectChildren();
        }
        /// <summary>
        /// The DoTransformPosition method transforms the position before any edit is activated. On default it returns the identically value.
        /// </summary>
        /// <param name="position">The mouse position.</param>
        /// <param name="applyraster">If true, the raster of plot are applcied for the returning position.</param>
        /// <returns>The transformed position</returns>
        /// <remarks>
        /// The ApplyRaster is important to guarantee the identification of vertices after editing.
        /// </remarks>
        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            if (applyraster) return position.ApplyRaster(this.Observable.ParentPlot.ParentProject.UnitSettings.ScaleRaster);
            else return position;
        }

        /// <summary>
        /// The DoPermitEdit method controls for any editing before it is activated.
        /// </summary>
        /// <returns>It returns true to permit activating, otherwise false.</returns>
        protected override bool DoPermitEdit()
        {
            // Editing is permitted only in Move mode; without a project context among the parents
            // it is denied.
            return base.DoPermitEdit() && this.Observable.TryFindSomeParent<Controller.ZmtProjectContext>(out Controller.ZmtProjectContext context) 
                                       && context.PlotMode == Controller.ZmtPlotMode.Move;
        }

        /// <summary>
        /// The DoPermitChildEdit method controls for any editing before it is activated.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns>It returns true to permit activating, otherwise false.</returns>
        protected override bool DoPermitChildEdit(GphObject child)
        {
            // Child edits pass the same mode check as the whole polygon.
            return this.DoPermitEdit() && base.DoPermitChildEdit(child);
        }
        /// <summary>
        /// The DoProcessEdit method calls any frame editing (moving, sizing) of the object.
        /// </summary>
        /// <param name="position">The position of the mouse.</param>
        /// <param name="scale">The scale of the base transformation.</param>
        protected override void DoProcessEdit(DoublePoint position, GphScale scale)
        {
            base.DoProcessEdit(position, scale);
            // The caption stays centred while the polygon is dragged.
            this.caption.Origin = this.Points.GetCentroid();
        }

        /// <summary>
        /// The DoProcessChildEdit method is called when the user moves a child object
        /// </summary>
        /// <param name="child">The child to edit.</param>
        /// <param name="position">The position of the mouse.</param>
        protected override void DoProcessChildEdit(GphObject child,DoublePoint position)
        {
            base.DoProcessChildEdit(child,position);
            this.caption.Origin = this.Points.GetCentroid();
        }
        /// <summary>
        /// The DoEdited method is called after the user edits the object.
        /// </summary>
        /// <param name="isMoved">If the user has moved the object true, otherwise false.</param>
        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);
            // Only a real move writes back; an edit without movement leaves the model unchanged.
            if(isMoved)
            {
                // ToArray copies the points now, so the dispatched work writes the points as they
                // were when the edit ended.
                var points = this.Points.ToArray();
                WorkDispatcher.GetInstance().Invoke(() =>
                {
                    this.Observable.ChangePoints(points);
                });
            }
        }
        /// <summary>
        /// The DoRender method plotes the shape and chylds on an IGphOutput.
        /// </summary>
        /// <param name="output">An IGphOutput to the render.</param>
        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            this.caption.Render(output);
            // The caption is always drawn, the dimensions only while selected.
            if (this.IsSelected) this.dimensions.Render(output);
        }
    }
}
