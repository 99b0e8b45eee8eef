using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    public enum ZmtCalculationType { Area, Volume, Perimeter }

    public enum ZmtCalculationOperator { Plus, Minus }

    /// <summary>
    /// Berechnung eines Plot-Objekts in einem Layer: Wert des Objekts, plus oder minus die Werte der Objekte der Schritte
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtCalculation : DataObject
    {
        /// <summary>
        /// Das berechnete Plot-Objekt
        /// </summary>
        [ManyToOne(Usage = MetaUsage.All)]
        public ZmtPlotObject AttachedObject { get; set; }

        /// <summary>
        /// Art der Berechnung
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        public ZmtCalculationType CalculationType { get; set; }

        /// <summary>
        /// Längeneinheit des Ergebnisses
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(SizeUnitId.Meter)]
        public SizeUnitId SizeUnitId { get; set; }

        /// <summary>
        /// Anzahl der angezeigten Nachkommastellen
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        [InitValue(2)]
        public int Decimals { get; set; }

        /// <summary>
        /// Die Berechnungsschritte
        /// </summary>
        [OneToMany(Usage = MetaUsage.All)]
        public IEnumerable<ZmtCalculationStep> Steps { get; protected set; }

        /// <summary>
        /// Assoziation zum zugehörigen Layer
        /// </summary>
        [ManyToOne(Usage = MetaUsage.Scheme)]
        public ZmtPlotLayer ParentLayer => (ZmtPlotLayer)this.Parent;

        /// <summary>
        /// Wert des Plot-Objekts in Art und Einheit der Berechnung
        /// </summary>
        [Column(Usage = MetaUsage.PublicReadOnly)]
        public double Value => AttachedObject == null ? 0 : AttachedObject.ComputeValue(CalculationType, SizeUnitId);

        /// <summary>
        /// Wert plus oder minus die Werte der Objekte aller Schritte; entfernte Objekte zählen nicht
        /// </summary>
        [Column(Usage = MetaUsage.PublicReadOnly)]
        public double Result
        {
            get
            {
                return Value + (from s in Steps
                                where s.Object != null && s.Object.IsActive
                                select (s.Operator == ZmtCalculationOperator.Minus ? -1 : 1) * s.Object.ComputeValue(CalculationType, SizeUnitId)).Sum();
            }
        }

        /// <summary>
        /// Entfernt die Berechnung, wenn ihr Plot-Objekt entfernt wird
        /// </summary>
        public void OnRemoveObject()
        {
            Delete();
        }

        /// <summary>
        /// Meldet die neu berechneten Werte an die Beobachter.
        /// </summary>
        protected override void DoCompute()
        {
            base.DoCompute();
            RefreshObserver();
        }
    }
}
