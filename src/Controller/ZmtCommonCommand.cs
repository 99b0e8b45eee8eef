/*
 * Handles the application-wide commands: page close, undo, redo, apply, help and exit, with one
 * instance per key as added by Register. DoCanExecute and DoExecute both branch on Key. Help and
 * exit work with no project open, page close needs a view model as its target, and the rest need a
 * ProjectContext. Undo and redo go through the project's undo manager and then refresh the whole
 * UI.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.ViewModel;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtCommonCommand : ZmtBaseCommand
    {
        public const string CmdPageClose = "CmdPageClose";

        public ZmtCommonCommand(string key) : base(key) { }

        public MvcViewModel Page => TargetObject as MvcViewModel;

        /// <summary>
        /// Returns null for each of the six keys that Register adds, so none of these commands uses
        /// the base undo manager; only some other key would reach the base value.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                switch (Key)
                {
                    case CmdPageClose:
                    case CmdUndo:
                    case CmdRedo:
                    case CmdApply:
                    case CmdHelp:
                    case CmdExit:
                        return null;
                    default:
                        return base.UndoManager;
                }
            }
        }

        /// <summary>
        /// Looks up the single ZmtProjectViewModel among the context's observers and returns its
        /// navigation. The result is null when there is no context or no such observer, and
        /// SingleOrDefault throws if more than one is found.
        /// </summary>
        public MvcViewModelNavigation Navigation
        {
            get
            {
                if (MvcContext != null)
                {
                    ZmtProjectViewModel projectViewModel = MvcContext.Observers.OfType<ZmtProjectViewModel>().SingleOrDefault();
                    return projectViewModel?.Navigation;
                }
                return null;
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtCommonCommand(CmdPageClose));
            commandSet.Add(new ZmtCommonCommand(CmdUndo));
            commandSet.Add(new ZmtCommonCommand(CmdRedo));
            commandSet.Add(new ZmtCommonCommand(CmdApply));
            commandSet.Add(new ZmtCommonCommand(CmdHelp));
            commandSet.Add(new ZmtCommonCommand(CmdExit));
        }

        protected override bool DoCanExecute()
        {
            switch (Key)
            {
                case CmdHelp:
                case CmdExit:
                    return true;
            }
            // Page close needs only a view model target, so it is checked before the project test
            // and works without an open project.
            if (Key == CmdPageClose)
                return TargetObject is MvcViewModel;

            if (ProjectContext == null)
                return false;

            switch (Key)
            {
                case CmdUndo:
                    return ProjectContext.UndoManager.HaveUndo();
                case CmdRedo:
                    return ProjectContext.UndoManager.HaveRedo();
                case CmdApply:
                    return true;
                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdPageClose:
                    ZmtMainViewModel.GetInstance()
                      .ClosePage(TargetObject as MvcViewModel);
                    break;

                case CmdUndo:
                    // RefreshAll runs after the undo step so the views are rebuilt from the
                    // project state it left behind; redo below follows the same order.
                    ProjectContext.UndoManager.ExecuteUndo();
                    ZmtAppController.GetInstance().UIMediator.RefreshAll();
                    break;

                case CmdRedo:
                    ProjectContext.UndoManager.ExecuteRedo();
                    ZmtAppController.GetInstance().UIMediator.RefreshAll();
                    break;

                case CmdApply:
                    break;

                case CmdHelp:
                    UIMediator.ShowHelp();
                    break;

                case CmdExit:
                    UIMediator.ApplicationExit();
                    break;
            }
        }
    }
}
