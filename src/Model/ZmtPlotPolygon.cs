/*
 * Stores a polygon's points as child vertex records and keeps them in step with a new point list.
 * InsertPoints appends one vertex per point. ChangePoints matches the new list to the existing
 * vertices by index: it overwrites the shared prefix, appends any extra points and deletes surplus
 * vertices. Both methods wrap their work in a BeginChange/EndChange pair inside try/finally, so
 * the pair closes even if an insert throws; when ChangePoints appends, it calls InsertPoints and
 * the pairs nest.
 */
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// Polygon eines zugehörigen Plots
    /// </summary>
    [Entity("", MetaUsage.PublicReadOnly)]
    [DiscriminatorValue("Polygon", MetaUsage.PublicReadOnly)]
    public class ZmtPlotPolygon : ZmtPlotObject
    {
        /// <summary>
        /// Container für die Polygon-Punkte
        /// </summary>
        [OneToMany("", "", true, MetaUsage.PublicReadOnly)]
        [ReferenceTarget(typeof(ZmtPlotPolygonVertex))]
        public IEnumerable<ZmtPlotPolygonVertex> Vertexes { get; protected set; }
        
        /// <summary>
        /// Liefert alle Punkte des Polygons zurück
        /// </summary>
        [Component("", "", "", MetaUsage.PublicReadOnly)]
        public override IEnumerable<DoublePoint> Points { get { return from e in Vertexes select e.Point; } }

        /// <summary>
        /// Fügt die Punkte im Vertexes-Container ein.
        /// </summary>
        public void InsertPoints(IEnumerable<DoublePoint> points, MetaUsage usage = MetaUsage.AppFunction)
        {
            BeginChange();

            try
            {
                foreach (DoublePoint p in points)
                {
                    // Creates one vertex per point under this polygon, and the initializer sets
                    // its point.
                    MetaSession.InsertReferenceInstance<ZmtPlotPolygonVertex>(this, (e) =>
                        {
                            /* Initialisierung */
                            e.Point = p;
                            return;
                        });
                }
            }
            finally
            {
                EndChange();
            }
        }

        /// <summary>
        /// Speichert das geänderte Polygon im Vertexes-Container 
        /// </summary>
        /// <param name="points">Verwendete Polygonpunkte</param>
        public void ChangePoints(IEnumerable<DoublePoint> points, MetaUsage usage = MetaUsage.AppFunction)
        {
            // The comparison depends on order, so the same points in a different order still count
            // as a change.
            if (points.SequenceEqual(Points))
            {
                return;
            }

            BeginChange();

            try
            {
                // Both lists are copied first, so later inserts and deletes do not shift the
                // indexes being read.
                var curr = Vertexes.ToList();
                var pend = points.ToList();

                for (int i = 0; i < pend.Count; ++i)
                {
                    if (i < curr.Count)
                    {
                        curr[i].ChangePoint(pend[i]);                        
                    }
                    else
                    {
                        // With 3 vertices and 5 points, indexes 0 to 2 are overwritten, then
                        // points 3 and 4 are appended here.
                        InsertPoints(points.Skip(i), usage);
                        break;
                    }
                }

                // With 5 vertices and 3 points, vertices 3 and 4 are deleted; this loop does
                // nothing when there are more points than vertices.
                for (int i = pend.Count; i < curr.Count; ++i)
                {
                    curr[i].Delete();
                }
            }
            finally
            {
                EndChange();
            }
        }
    }
}
