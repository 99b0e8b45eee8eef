/*
 * Deletes the selected plot object and moves it to the front or back of its plot's object list. A
 * general delete routes to whichever specific delete is enabled. DoCanExecute and DoExecute both
 * start from the single selected ZmtPlotObject and its parent plot's Objects cast to IList, and
 * reordering is offered only when that cast works. After a change of list order, RefreshObserver
 * is called on each object whose index may have moved.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtPlotObjectCommand : ZmtBaseCommand
    {
        public const string CmdPlotObjectDelete = "CmdPlotObjectDelete";
        public const string CmdPlotObjectBringToFront = "CmdPlotObjectBringToFront";
        public const string CmdPlotObjectBringToBack = "CmdPlotObjectBringToBack";

        public ZmtPlotObjectCommand(string key) : base(key) { }

        /// <summary>
        /// The general delete is never shown, though it stays executable.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                switch (Key)
                {
                    case CmdDelete:
                        return false;
                }
                return base.IsVisible;
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtPlotObjectCommand(CmdDelete));
            commandSet.Add(new ZmtPlotObjectCommand(CmdPlotObjectDelete));
            commandSet.Add(new ZmtPlotObjectCommand(CmdPlotObjectBringToFront));
            commandSet.Add(new ZmtPlotObjectCommand(CmdPlotObjectBringToBack));
        }

        protected override bool DoCanExecute()
        {
            if (MvcContext == null)
                return false;

            var item = MvcContext.Selected.SelectSingle<ZmtPlotObject>();
            var objects = item?.ParentPlot.Objects as IList<ZmtPlotObject>;

            switch (Key)
            {
                // Enabled when either the polygon-vertex delete or the plot-object delete is
                // enabled; the vertex check comes first, matching DoExecute.
                case CmdDelete:
                    var commandPV = CommandSet["PlotPolygonVertex"]
                      [ZmtPlotPolygonVertexCommand.CmdPlotPolygonVertexDelete];
                    if (commandPV == null || !commandPV.IsEnabled)
                    {
                        return CommandSet["PlotObject"]
                          [CmdPlotObjectDelete]?.IsEnabled ?? false;
                    }
                    else
                    {
                        return true;
                    }
                case CmdPlotObjectDelete:
                    return item != null;
                case CmdPlotObjectBringToFront:
                    if (item == null || objects == null)
                        return false;
                    // For three objects, front is offered at Position 2 or 3 and back at Position
                    // 1 or 2, so an item at either end is never moved onto its own place.
                    return item.Position > 1;
                case CmdPlotObjectBringToBack:
                    if (item == null || objects == null)
                        return false;
                    return item.Position < item.ParentPlot.Objects.Count();
            }
            return false;
        }

        /// <summary>
        /// Relies on DoCanExecute having passed: item and objects are used without null checks for
        /// the delete and reorder keys, and index is -1 when there is no list.
        /// </summary>
        protected override void DoExecute()
        {
            var item = MvcContext.Selected.SelectSingle<ZmtPlotObject>();
            var objects = item?.ParentPlot.Objects as IList<ZmtPlotObject>;
            int index = objects?.IndexOf(item) ?? -1;

            switch (Key)
            {
                case CmdDelete:
                    {
                        var commandPV = CommandSet["PlotPolygonVertex"]
                          [ZmtPlotPolygonVertexCommand.CmdPlotPolygonVertexDelete];
                        // Vertex deletion is tried first; the plot-object delete runs only when
                        // vertex deletion is disabled.
                        if (commandPV != null && commandPV.IsEnabled)
                        {
                            commandPV.Execute();
                        }
                        else if (CommandSet["PlotObject"]
                          [CmdPlotObjectDelete]?.IsEnabled ?? false)
                        {
                            CommandSet["PlotObject"]
                              [CmdPlotObjectDelete].Execute();
                        }
                    }
                    break;
                case CmdPlotObjectDelete:
                    item.Delete();
                    // Refreshes each object from the deleted item's old index to the end of the
                    // list; nothing before that index is touched.
                    for (int i = index; i < objects.Count; i++)
                    {
                        objects[i].RefreshObserver();
                    }
                    break;
                case CmdPlotObjectBringToFront:
                    objects.Remove(item);
                    objects.Insert(0, item);
                    // Every object is refreshed, since all entries that were ahead of the moved
                    // item shift up by one index.
                    foreach (var o in objects)
                    {
                        o.RefreshObserver();
                    }
                    break;
                case CmdPlotObjectBringToBack:
                    objects.Remove(item);
                    objects.Add(item);
                    // Only indices from the old position onward change: for [A, B, C, D] with B at
                    // index 1, the list becomes [A, C, D, B] and indices 1 to 3 are refreshed.
                    for (int i = index; i < objects.Count; i++)
                    {
                        objects[i].RefreshObserver();
                    }
                    break;
            }
        }
    }
}
