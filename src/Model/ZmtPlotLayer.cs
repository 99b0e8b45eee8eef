using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A layer of a plot with a calculation for each plot object.
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtPlotLayer : DataObject
    {
        /// <summary>
        /// The calculations of the layer.
        /// </summary>
        [OneToMany(Usage = MetaUsage.All)]
        public IEnumerable<ZmtCalculation> Calculations { get; protected set; }

        /// <summary>
        /// The position of the layer in the plot.
        /// </summary>
        [Column(Usage = MetaUsage.Scheme)]
        public int Position
        {
            // The position is derived from the index in the plot's Layers, not stored.
            get { return this.ParentPlot.Layers.PositionOf(this); }
        }

        /// <summary>
        /// The parent plot of the layer.
        /// </summary>
        [ManyToOne(Usage = MetaUsage.Scheme)]
        public ZmtPlot ParentPlot
        {
            get { return (ZmtPlot)this.Parent; }
        }

        /// <summary>
        /// Returns the calculation of the layer for a plot object.
        /// </summary>
        /// <param name="plotObject">The plot object.</param>
        /// <param name="create">If true, a calculation is created for an active object, in case none exists.</param>
        /// <returns>The calculation or null.</returns>
        public ZmtCalculation CalculationByPlotObject(ZmtPlotObject plotObject, bool create)
        {
            // Only the first calculation attached to the object is returned.
            ZmtCalculation calculation = this.Calculations.FirstOrDefault(c => c.AttachedObject == plotObject);
            // A calculation is created only for an active object; for an inactive one the result
            // stays null even with create set.
            if (calculation == null && create && plotObject.IsActive)
            {
                calculation = this.MetaSession.InsertReferenceInstance<ZmtCalculation>(this, (c) => c.AttachedObject = plotObject);
            }
            return calculation;
        }

        /// <summary>
        /// Computes all calculations of the layer.
        /// </summary>
        protected override void DoCompute()
        {
            base.DoCompute();
            // Every calculation of the layer is recomputed, in the order of Calculations.
            foreach (ZmtCalculation calculation in this.Calculations)
            {
                calculation.Compute();
            }
        }
    }
}
