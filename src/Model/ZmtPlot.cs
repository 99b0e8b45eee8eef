using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A plot (floor plan) of a project with its objects and layers.
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtPlot : DataObject
    {
        /// <summary>
        /// The width of the plot.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(100)]
        public double Width { get; protected set; }

        /// <summary>
        /// The height of the plot.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(100)]
        public double Height { get; protected set; }

        /// <summary>
        /// The objects of the plot; their order is their position.
        /// </summary>
        [OneToMany(Usage = MetaUsage.All)]
        public IEnumerable<ZmtPlotObject> Objects { get; protected set; }

        /// <summary>
        /// The layers of the plot.
        /// </summary>
        [OneToMany(Usage = MetaUsage.All)]
        public IEnumerable<ZmtPlotLayer> Layers { get; protected set; }

        /// <summary>
        /// The parent project of the plot.
        /// </summary>
        [ManyToOne(Usage = MetaUsage.Scheme)]
        public ZmtProject ParentProject
        {
            get { return (ZmtProject)this.Parent; }
        }

        /// <summary>
        /// Adds a new polygon with the points at the end of the objects.
        /// </summary>
        /// <param name="points">The points of the polygon.</param>
        /// <returns>The new polygon.</returns>
        public ZmtPlotPolygon AddPolygon(IEnumerable<DoublePoint> points)
        {
            // The polygon is created with this plot as parent, and its points are set in the
            // initializer; its Position is its index in Objects.
            return this.MetaSession.InsertReferenceInstance<ZmtPlotPolygon>(this, (p) => p.InsertPoints(points));
        }
    }
}
