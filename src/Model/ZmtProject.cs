using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A project with settings and a list of plots.
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtProject : DataObject
    {
        /// <summary>
        /// The unit settings of the project.
        /// </summary>
        [Component(Usage = MetaUsage.All)]
        public ZmtUnitSettings UnitSettings { get; protected set; }

        /// <summary>
        /// The plots of the project.
        /// </summary>
        [OneToMany(Usage =MetaUsage.All)]
        public IEnumerable<ZmtPlot> Plots { get; protected set; }

        /// <summary>
        /// The project context of the project.
        /// </summary>
        public Controller.ZmtProjectContext ProjectContext
        {
            // Null whenever the parent is not a project context, e.g. before the project is
            // attached.
            get { return (Parent as Controller.ZmtProjectContext); }
        }
        /// <summary>
        /// The DoCompute method is called by the automatic computing process with the dispatcher.
        /// </summary>
        protected override void DoCompute()
        {
            // The base computation runs first, before any observers of plots are refreshed.
            base.DoCompute();
            foreach (var plot in this.Plots)
            {
                foreach (var obj in plot.Objects)
                {
                    // Every object of every plot is refreshed on each compute, not only changed
                    // ones.
                    obj.RefreshObserver();
                }
                // Calculations are reached through the layers of the plot, so calculations of all
                // layers are refreshed.
                foreach (var calc in plot.Layers.SelectMany(l => l.Calculations))
                {
                    calc.RefreshObserver();
                }
            }
        }

    }
}
