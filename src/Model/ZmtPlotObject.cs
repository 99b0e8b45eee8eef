using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// Basisklasse aller Plot-Objekte
    /// </summary>
    [DiscriminatorColumn("Type", XtDataType.String, 0, 0, false, false, false, MetaUsage.PublicReadOnly)]
    [XmlAttribute]
    public abstract class ZmtPlotObject : DataObject
    {
        /// <summary>
        /// Punkte des Plot-Objekts
        /// </summary>
        [Component("", "", "", MetaUsage.PublicReadOnly)]
        public abstract IEnumerable<DoublePoint> Points { get; }

        /// <summary>
        /// Überschrift für das Plot-Objekt in Meta-UI-Textdaten
        /// </summary>
        [Column("Caption", XtDataType.String, 0, 0, false, false, true, MetaUsage.AppFunction)]
        public string Caption
        {
            get
            {
                // Every plot object gets the same caption, taken from the UI resource
                // "Label_PlotObject".
                return AppController.GetInstance().UIMediator.GetResourceString("Label_PlotObject", "");
            }
        }

        /// <summary>
        /// Position des Plot-Objekts innerhalb des Plots
        /// </summary>
        [Column("Position", XtDataType.String, 0, 0, false, false, true, MetaUsage.AppFunction)]
        public int Position
        {
            get
            {
                // The position is derived from the index in the parent plot's Objects, not stored.
                return ParentPlot.Objects.PositionOf(this);
            }
        }

        /// <summary>
        /// Name des ZmtPlotObject. Startwert wird generiert aus Caption und Position
        /// </summary>
        [Column("Name", XtDataType.String, 100, 0, false, false, false, MetaUsage.PublicReadOnly)]
        [InitValueExpression("p => p.Caption + \" \" + p.Position.ToString()")]
        public string Name { get; internal set; }
       
        /// <summary>
        /// Tiefe des Plot-Objekts
        /// </summary>
        [Column("Depth", XtDataType.String, 0, 0, false, false, true, MetaUsage.PublicReadOnly)]
        public double Depth { get; internal set; }

        /// <summary>
        /// Gibt an, ob die Punkte ein gültiges Polygon bilden.
        /// </summary>
        [Column("IsValid", XtDataType.String, 0, 0, false, false, true, MetaUsage.PublicReadOnly)]
        public bool IsValid { get; protected set; }

        /// <summary>
        /// Assoziation zum zugehörigen Plot
        /// </summary>
        [ManyToOne("", false, MetaUsage.AppFunction)]
        public ZmtPlot ParentPlot => (ZmtPlot)this.Parent;

        /// <summary>
        /// Abkürzung zum Projekt über den Plot
        /// </summary>
        public ZmtProject ParentProject => ParentPlot.ParentProject;

        /// <summary>
        /// Alle verbundenen Calculations
        /// </summary>
        public IEnumerable<ZmtCalculation> Calculations
        {
            get
            {
                return from c in ParentPlot.Layers.SelectMany(l => l.Calculations) where c.AttachedObject == this select c;
            }
        }

        /// <summary>
        /// Alle verbundenen Calculation-Steps
        /// </summary>
        public IEnumerable<ZmtCalculationStep> CalculationSteps
        {
            get
            {
                return from s in ParentPlot.Layers.SelectMany(l => l.Calculations).SelectMany(c => c.Steps) where s.Object == this select s;
            }
        }

        /// <summary>
        /// Berechnet den Wert für calculationType
        /// </summary>
        public double ComputeValue(ZmtCalculationType calculationType, SizeUnitId sizeUnitId)
        {
            // suid is the project's unit of the points; sizeUnitId is the unit of the result.
            SizeUnitId suid = ParentProject.UnitSettings.SizeUnitId;

            switch (calculationType)
            {
                case ZmtCalculationType.Area:
                    return Points.GetArea(suid, sizeUnitId);
                case ZmtCalculationType.Volume:
                    // The volume is derived from the points and Depth.
                    return Points.GetVolume(Depth, suid, sizeUnitId);
                case ZmtCalculationType.Perimeter:
                    return Points.GetPerimeter(suid, sizeUnitId);
                default:
                    // Every new calculation type needs its own case here; otherwise this throws.
                    throw new NotImplementedException(string.Format("Unknown {0} {1}!", typeof(ZmtCalculationType).Name, calculationType.ToString()));
            }
        }

        /// <summary>
        /// Entfernt das Objekt bei Deaktivierung aus den Berechnungen aller Layer
        /// </summary>
        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // Only deactivation is handled here; every layer is recomputed, even those without a
            // calculation for this object.
            if (!IsActive)
            {
                foreach (ZmtPlotLayer layer in ParentPlot.Layers)
                {
                    // create is false, so deactivation never creates calculations.
                    var calc = layer.CalculationByPlotObject(this, false);
                    if (calc != null)
                    {
                        calc.OnRemoveObject();
                    }

                    layer.Compute();
                }
            }
        }

        /// <summary>
        /// Berechnet die Gültigkeit und alle abhängigen Berechnungen neu.
        /// </summary>
        protected override void DoCompute()
        {
            base.DoCompute();

            // Validity is recomputed before the dependent calculations, so they see the current
            // value.
            IsValid = Points.IsValid(12);

            // Both the calculations attached to this object and those with a step using it are
            // recomputed; Union makes a calculation reachable both ways compute only once.
            foreach (ZmtCalculation calc in Calculations.Union(CalculationSteps.Select(s => s.ParentCalculation).Distinct()))
            {
                calc.Compute();
            }
        }
    }
}
