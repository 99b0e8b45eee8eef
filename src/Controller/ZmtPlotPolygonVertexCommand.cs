/*
 * Adds and deletes vertices of a plot polygon, based on the single selected vertex. A new vertex
 * is placed halfway along the edge to the following vertex and inserted right after the selected
 * one. Deletion always leaves at least three vertices.
 */
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtPlotPolygonVertexCommand : ZmtBaseCommand
    {
        public const string CmdPlotPolygonVertexNew = "CmdPlotPolygonVertexNew";
        public const string CmdPlotPolygonVertexDelete = "CmdPlotPolygonVertexDelete";

        public ZmtPlotPolygonVertexCommand(string key) : base(key) { }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtPlotPolygonVertexCommand(CmdPlotPolygonVertexNew));
            commandSet.Add(new ZmtPlotPolygonVertexCommand(CmdPlotPolygonVertexDelete));
        }

        protected override bool DoCanExecute()
        {
            if (MvcContext == null)
                return false;

            var item = MvcContext.Selected
              .SelectSingle<ZmtPlotPolygonVertex>(typeof(ZmtPlotPolygon));

            switch (Key)
            {
                case CmdPlotPolygonVertexNew:
                    return item != null;
                case CmdPlotPolygonVertexDelete:
                    // Allowed only above three vertices, so a polygon never drops below a triangle
                    // through this command.
                    if (item != null)
                        return item.ParentPolygon.Vertexes.Count() > 3;
                    break;
            }
            return false;
        }

        protected override void DoExecute()
        {
            var item = MvcContext.Selected
                .SelectSingle<ZmtPlotPolygonVertex>(typeof(ZmtPlotPolygon));
            DoublePoint newPoint;

            switch (Key)
            {
                case CmdPlotPolygonVertexNew:
                    // The new point is the centroid of the segment to item.Next, which is its
                    // midpoint: from (0, 0) to (4, 2) it is (2, 1). It is inserted at the selected
                    // vertex's index plus one.
                    newPoint = new DoubleLine(item.Point, item.Next.Point).Centroid;
                    ProjectContext.MetaSession.InsertReferenceInstance<ZmtPlotPolygonVertex>(
                      item.ParentPolygon, p => p.Point = newPoint,
                      item.ParentPolygon.Vertexes.IndexOf(item) + 1);
                    // The selected vertex is then unselected; the new vertex is not selected here.
                    MvcContext.UnSelect(item);
                    break;
                case CmdPlotPolygonVertexDelete:
                    item.Delete();
                    break;
            }
        }
    }
}
