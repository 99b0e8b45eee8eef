/*
 * Adds and deletes layers of a plot, working from the current selection in the MVC context. A new
 * layer is inserted into the selected plot and becomes the selection. Deleting a layer moves the
 * selection to a sibling item when there is one.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtPlotLayerCommand : ZmtBaseCommand
    {
        public const string CmdPlotLayerNew = "CmdPlotLayerNew";
        public const string CmdPlotLayerDelete = "CmdPlotLayerDelete";

        public ZmtPlotLayerCommand(string key) : base(key) { }

        /// <summary>
        /// The delete command is shown only when it can run, so it disappears instead of being
        /// greyed out; other keys keep the base visibility.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                switch (Key)
                {
                    case CmdPlotLayerDelete:
                        return CanExecute();
                }
                return base.IsVisible;
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtPlotLayerCommand(CmdPlotLayerNew));
            commandSet.Add(new ZmtPlotLayerCommand(CmdPlotLayerDelete));
        }

        protected override bool DoCanExecute()
        {
            if (MvcContext == null)
                return false;

            switch (Key)
            {
                case CmdPlotLayerNew:
                    return MvcContext.Selected.SelectSingle<ZmtPlot>() != null;
                case CmdPlotLayerDelete:
                    ZmtPlotLayer layer = MvcContext.Selected
                      .SelectSingle<ZmtPlotLayer>(typeof(ZmtPlot));
                    // Deletion needs more than one layer in the parent plot, so a plot never loses
                    // its last layer through this command.
                    if (layer != null)
                        return layer.ParentPlot.Layers.Count() > 1;
                    break;
            }
            return false;
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdPlotLayerNew:
                    ZmtPlot plot = MvcContext.Selected.SelectSingle<ZmtPlot>();
                    MvcContext.Select(MvcContext.MetaSession
                      .InsertReferenceInstance<ZmtPlotLayer>(plot, null));
                    break;
                case CmdPlotLayerDelete:
                    var layer = MvcContext.Selected.SelectSingle<ZmtPlotLayer>(typeof(ZmtPlot));
                    layer.Delete();
                    // The sibling is looked up after Delete and the first one found is selected;
                    // when there is none, the selection is left as it is.
                    object item = layer.GetSiblingItems(true).FirstOrDefault();
                    if (item != null)
                        MvcContext.Select(item);
                    break;
            }
        }
    }
}
