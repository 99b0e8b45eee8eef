/*
 * Switches the project's page between print preview and plots, and steps back through the page
 * history. Each key maps through NavigationType to a view model type, and the navigation object is
 * found on the project view model among the context's observers. A target command is checked while
 * its page is current and is disabled there. The back command depends on the history that the
 * navigation keeps.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.ViewModel;
using System;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtNavigateCommand : ZmtBaseCommand
    {
        public const string CmdNavigateToPrintPreview = "CmdNavigateToPrintPreview";
        public const string CmdNavigateToPlots = "CmdNavigateToPlots";
        public const string CmdNavigateBack = "CmdNavigateBack";

        public ZmtNavigateCommand(string key) : base(key) { }

        /// <summary>
        /// Maps the key to the page type to open: print preview and plots get their view model
        /// types, back gets null, and any other key throws InvalidOperationException.
        /// </summary>
        public Type NavigationType
        {
            get
            {
                switch (Key)
                {
                    case CmdNavigateToPrintPreview:
                        return typeof(ZmtPrintViewModel);
                    case CmdNavigateToPlots:
                        return typeof(ZmtPlotViewModel);
                    case CmdNavigateBack:
                        break;
                    default:
                        throw new InvalidOperationException(
                          string.Format("Unknown Command {0}!", Key));
                }
                return null;
            }
        }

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


        public override bool IsChecked
        {
            get
            {
                if (Key == CmdNavigateBack)
                    return false;
                // Compares the exact runtime type, so a page whose type derives from the target
                // type would not count as current.
                return Navigation != null &&
                       Navigation.Current.GetType() == NavigationType;
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtNavigateCommand(
              ZmtNavigateCommand.CmdNavigateToPrintPreview));
            commandSet.Add(new ZmtNavigateCommand(
              ZmtNavigateCommand.CmdNavigateToPlots));
            commandSet.Add(new ZmtNavigateCommand(
              ZmtNavigateCommand.CmdNavigateBack));
        }

        protected override bool DoCanExecute()
        {
            if (Key == CmdNavigateBack)
                return Navigation != null && Navigation.CanNavigateBack();

            // Disabled while the target page is already current, so the command cannot open the
            // same page again.
            return Navigation != null &&
                   Navigation.Current.GetType() != NavigationType;
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdNavigateBack:
                    // Goes back exactly one step in the history.
                    Navigation.NavigateBack(1);
                    break;
                default:
                    Navigation.NavigateChild(NavigationType, false);
                    break;
            }
        }
    }
}
