using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A step of a calculation: adds or subtracts the value of another plot object.
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtCalculationStep : DataObject
    {
        /// <summary>
        /// The plot object whose value is added or subtracted.
        /// </summary>
        [ManyToOne(Usage = MetaUsage.All)]
        public ZmtPlotObject Object { get; set; }

        /// <summary>
        /// Adds (Plus) or subtracts (Minus) the value of the object.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        public ZmtCalculationOperator Operator { get; set; }

        /// <summary>
        /// The position of the step in the calculation.
        /// </summary>
        [Column(Usage = MetaUsage.Scheme)]
        public int Position
        {
            // The position is not stored; it is the index in the parent's Steps and changes when
            // steps are reordered.
            get { return this.ParentCalculation.Steps.PositionOf(this); }
        }

        /// <summary>
        /// The parent calculation of the step.
        /// </summary>
        [ManyToOne(Usage = MetaUsage.Scheme)]
        public ZmtCalculation ParentCalculation
        {
            get { return (ZmtCalculation)this.Parent; }
        }

        /// <summary>
        /// An object can be assigned, if it is not the object of the calculation and no other step of the calculation uses it.
        /// </summary>
        /// <param name="plotObject">The plot object.</param>
        /// <returns>Returns true, if the object can be assigned, otherwise false.</returns>
        public bool CanAssignObject(ZmtPlotObject plotObject)
        {
            // Example: with steps A→X and B→Y, step A may take X again or a new Z, but not Y or
            // the calculation's own object. The step itself is excluded from the check.
            return plotObject != this.ParentCalculation.AttachedObject
                && !this.ParentCalculation.Steps.Any(s => s != this && s.Object == plotObject);
        }

        /// <summary>
        /// The DoCompute method computes the parent calculation again.
        /// </summary>
        protected override void DoCompute()
        {
            base.DoCompute();
            // Any change to a step recomputes the whole parent calculation.
            this.ParentCalculation.Compute();
        }
    }
}
