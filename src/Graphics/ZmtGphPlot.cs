using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Product.Zonemeter.Model;
using AlveFen.FFrx.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Graphics
{
    /// <summary>
    /// The ZmtGphPlot class ist die Grafik zum Plan.
    /// </summary>
    public class ZmtGphPlot : GphObjectSet
    {
        /// <summary>
        /// <c>ctor</c>
        /// </summary>
        /// <param name="observable"></param>
        public ZmtGphPlot(ZmtPlot observable)
        {
            this.Observable = observable;
            // Observable is assigned first because the insert graphic is built from it; passing
            // this makes the plot graphic its parent.
            this.PolygonInsert = new ZmtGphPolygonInsert(this, this.Observable);
            this.Objects = new GphObjectList<GphObject>(this);
        }

        /// <summary>
        /// Das Observable ist der Plan.
        /// </summary>
        public ZmtPlot Observable { get; private set; }
        /// <summary>
        /// Die Grafik für das Einfügen neuer Polygone.
        /// </summary>
        public ZmtGphPolygonInsert PolygonInsert { get; private set; }
        /// <summary>
        /// Die Liste der Grafiken.
        /// </summary>
        public GphObjectList<GphObject> Objects { get; private set; }

        /// <summary>
        /// The UpdateObject method updates the graphic for a plot object.
        /// </summary>
        /// <param name="observable">The observable plot-object.</param>
        /// <param name="status">The status of the observable.</param>
        public void UpdateObject(ZmtPlotObject observable, MvcObservableStatus status)
        {
            // Only polygons are supported: inserting or updating any other plot object type
            // throws, while removal works for any type.
            switch (status)
            {
                case MvcObservableStatus.Inserted:
                    if (observable is ZmtPlotPolygon) this.Objects.Add(new ZmtGphPolygonEdit(observable as ZmtPlotPolygon));
                    else throw new InvalidOperationException("Unknown Plot-Object!");
                    break;
                case MvcObservableStatus.Updated:
                    // Find must return the edit graphic added on insert; if it returns null, the
                    // as-cast yields null and the Update call throws.
                    if (observable is ZmtPlotPolygon) (this.Objects.Find(observable) as ZmtGphPolygonEdit).Update();
                    else throw new InvalidOperationException("Unknown Plot-Object!");
                    break;
                case MvcObservableStatus.Removed: 
                    this.Objects.FindAndRemove(observable); 
                    break;
            }
            // Sorting by the tag's Position after every change keeps the graphics in the order of
            // the plot's Objects, e.g. positions 2, 0, 1 become 0, 1, 2.
            this.Objects.SortByTag<ZmtPlotObject>((x, y) => x.Position - y.Position);
            this.Objects.Refresh();
        }
        /// <summary>
        /// The UpdateCalculation method updates the graphic of the plot for a calculation.
        /// </summary>
        /// <param name="observable"></param>
        public void UpdateCalculation(ZmtCalculation observable)
        {
            // Cast throws if any entry is not a ZmtGphPolygonEdit; this holds only while
            // UpdateObject adds nothing but polygon edits.
            foreach(ZmtGphPolygonEdit polygon in this.Objects.Cast<ZmtGphPolygonEdit>())
            {
                // Color 0 is written whenever the calculation is not selected or the polygon takes
                // no part, so an earlier highlight is cleared.
                int color = 0;
                if (observable.MvcContext.Selected.Contains<ZmtCalculation>(observable))
                {
                    // The attached object gets the same color as a Plus step.
                    if (observable.AttachedObject == polygon.Observable) color = 0x00008000;
                    else
                    {
                        // Only the first step for the polygon counts; CanAssignObject allows one
                        // step per object.
                        var step = (observable.Steps.Where(s => s.Object == polygon.Observable)).FirstOrDefault();
                        if (step != null)
                        {
                            switch (step.Operator)
                            {
                                case ZmtCalculationOperator.Plus: color = 0x00008000; break;
                                case ZmtCalculationOperator.Minus: color = 0x00000080; break;
                            }
                        }
                    }
                }
                polygon.Polygon.BorderDash.Brush.Color = color;

            }
            this.Objects.Refresh();
        }

        /// <summary>
        /// The GetContent method returns a list of all content.
        /// </summary>
        /// <returns>The IEnumerable for <see cref="GphObject"/> of the content.</returns>
        protected override IEnumerable<GphObject> GetContent()
        {
            // The insert graphic comes first in the content, followed by the edit graphics; Union
            // drops duplicates.
            return this.PolygonInsert.AsSingle().Cast<GphObject>().Union(this.Objects);
        }
        /// <summary>
        /// The DoHandleTake method is called after the TakeMethod
        /// </summary>
        /// <param name="position">The mouse position.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>It returns true if an requested effect occord, otherwise false.</returns>
        protected override bool DoHandleTake(DoublePoint position, GphScale scale)
        {
            // A take that locates nothing clears the child selection before the base handling
            // runs.
            if (!this.DoHandleLocate(position, scale))
            {
                this.UnSelectChildren(null);
            }
            return base.DoHandleTake(position, scale);
        }
    }
}
