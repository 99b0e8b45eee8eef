using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Objects;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Model
{
    /// <summary>
    /// A vertex of a polygon specified by its location
    /// </summary>
    [Entity(Usage = MetaUsage.All)]
    public class ZmtPlotPolygonVertex : DataObject
    {
        /// <summary>
        /// Set while this vertex holds a change it began on its prior vertex, which it must end
        /// again.
        /// </summary>
        private bool priorChange;
        /// <summary>
        /// Set while this vertex holds a change it began on its parent polygon.
        /// </summary>
        private bool polygonChange;
        /// <summary>
        /// The prior sibling vertex in the polygon.
        /// </summary>
        public ZmtPlotPolygonVertex Prior
        {
            get
            {
                var vertexes = this.SiblingVertices.ToList();
                var position = vertexes.IndexOf(this);
                // The vertices form a ring, so the first vertex's prior is the last one.
                if (position == 0) return vertexes[vertexes.Count - 1];
                else if (position > 0) return vertexes[position - 1];
                else return this;
            }
        }
        /// <summary>
        /// The next sibling vertex in the polygon.
        /// </summary>
        public ZmtPlotPolygonVertex Next
        {
            get
            {
                var vertexes = this.SiblingVertices.ToList();
                var position = vertexes.IndexOf(this);
                // The last vertex's next is the first, which closes the ring.
                if (position < vertexes.Count - 1) return vertexes[position + 1];
                else if (position >= 0) return vertexes[0];
                else return this;
            }
        }

        /// <summary>
        /// The position of the vertex in the polygon.
        /// </summary>
        [Column(Usage = MetaUsage.Scheme)]
        public int Position
        {
            // Position is 1-based, so the first vertex has position 1.
            get { return this.SiblingVertices.IndexOf(this) + 1; }
        }

        /// <summary>
        /// The point coordinates of the vertex in the polygon.
        /// </summary>
        [Component(Usage = MetaUsage.All)]
        public DoublePoint Point { get;  set; }
        /// <summary>
        /// The point coordinates of the next vertex in the polygon.
        /// </summary>
        [Component("", "Next", "", MetaUsage.Scheme)]
        public DoublePoint NextPoint 
        { 
            // For the last vertex this is the first vertex's point, which gives the closing edge
            // of the polygon.
            get { return this.Next.Point; } 
        }

        /// <summary>
        /// The parent polygon of the vertex.
        /// </summary>
        [ManyToOne(Usage = MetaUsage.Scheme)]
        public ZmtPlotPolygon ParentPolygon
        {
            // A null parent gives null. A parent that is not a polygon throws
            // InvalidCastException.
            get { return (ZmtPlotPolygon)this.Parent; }
        }
        /// <summary>
        /// The vertices of the polygon.
        /// </summary>
        private IEnumerable<ZmtPlotPolygonVertex> SiblingVertices
        {
            get { return this.GetSiblingItems(true).Cast<ZmtPlotPolygonVertex>(); }
        }
        /// <summary>
        /// The RefreshObserver method refreshes the observer of the observable object. 
        /// If a change of the prior vertex is active, it also refreshes the observer of the prior vertex.
        /// </summary>
        /// <param name="details">A detail information of the refreshing.</param>
        public override void RefreshObserver(object details = null)
        {
            base.RefreshObserver(details);
            // The prior vertex's NextPoint is this vertex's Point, so the prior vertex's observers
            // must see the change as well.
            if (this.priorChange)
            {
                Prior.RefreshObserver(details);
            }
        }

        /// <summary>
        /// The ChangePoint changes the point of the vertex.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="usage">A usage category of the change.</param>
        /// <returns>Returns true, if the point of the vertex has changed, otherwise false.</returns>
        public bool ChangePoint(DoublePoint point, MetaUsage usage = MetaUsage.Scheme)
        {
            // An equal point begins no change and returns false.
            if (point != this.Point)
            {
                this.BeginChange(usage);
                try { this.Point = point; }
                finally { this.EndChange(); }
                return true;
            }
            return false;
        }
        /// <summary>
        /// The DoActiveChanged method calls after changes of the IsActive-Property of the own object.
        /// </summary>
        /// <param name="isNew">It identifies whether the status has changed because the object is new or was deleted.</param>
        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);
            // Adding or removing a vertex shifts the Position, Prior and Next of its siblings, so
            // the polygon and all siblings are refreshed.
            this.ParentPolygon.Change();
            this.RefreshSiblingItems(true,true,false);
        }
        /// <summary>
        /// The AfterBeginChange method calls after activating the change.
        /// </summary>
        protected override void AfterBeginChange()
        {
            base.AfterBeginChange();
            // A change here also alters the prior vertex's NextPoint, so a change is begun on the
            // prior vertex and on the polygon. priorChange is set before Prior.BeginChange. When
            // the prior vertex runs this method in turn, it finds Next.priorChange set and stops,
            // so the change does not run around the whole ring. A lone vertex, whose prior is
            // itself, skips this.
            if (this.Prior != this && !this.priorChange && !this.Next.priorChange)
            {
                this.priorChange = true;
                this.Prior.BeginChange(this.ChangeUsage);
                if (this.ParentPolygon != null)
                {
                    this.polygonChange = true;
                    this.ParentPolygon.BeginChange(this.ChangeUsage);
                }
            }
        }
        /// <summary>
        /// The BeforeEndChange method calls after changes are deactivated.
        /// </summary>
        protected override void BeforeEndChange()
        {
            base.BeforeEndChange();
            // Ends exactly the changes begun in AfterBeginChange. Each flag is cleared before its
            // EndChange call, so re-entering this method cannot end a change twice.
            if (this.priorChange)
            {
                this.priorChange = false;
                this.Prior.EndChange();
            }
            if(this.polygonChange)
            {
                this.polygonChange = false;
                this.ParentPolygon.EndChange();
            }
        }
    }
}
