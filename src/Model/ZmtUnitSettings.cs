using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A value class for settings of size-values
    /// </summary>
    public class ZmtUnitSettings
    {
        /// <summary>
        /// The Id of size units for the project.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(SizeUnitId.Meter)]
        public SizeUnitId SizeUnitId { get; protected set; }
        /// <summary>
        /// The size units for the project.
        /// </summary>
        [OneToOne(Usage = MetaUsage.All)]
        public SizeUnit SizeUnit
        {
            // Resolved from SizeUnitId on every read and not stored, so changing SizeUnitId
            // changes the unit at once; by default SizeUnitId is Meter.
            get { return SizeUnit.GetSizeUnitById(this.SizeUnitId); }
        }

        /// <summary>
        /// The scale of the project for calculate sizes on screen.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(1)]
        public int ScaleDividend { get; protected set; }
        /// <summary>
        /// The scale of the project for calculate sizes on screen.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(50)]
        public int ScaleDivisor { get; protected set; }

        /// <summary>
        /// The base size of the project for calculating the scale.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(10)]
        public int ScaleSize { get; protected set; }

        /// <summary>
        /// The raster size of the project for graphic-editing.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(10)]
        public double ScaleRaster { get; protected set; }
    }
}
