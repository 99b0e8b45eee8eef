using AlveFen.Common.Shell;
using AlveFen.Product.Zonemeter.ViewModel;

namespace AlveFen.Product.Zonemeter
{
    /// <summary>
    /// The start of ZONEmeter: starts the application, opens the documents named on the command line
    /// and runs the shell until the user exits.
    /// </summary>
    public static class ZmtApp
    {
        public static void Main(string[] args)
        {
            // Startup comes first because it creates the main view model and the recent-document
            // list that opening files relies on.
            ZmtAppController app = ZmtAppController.GetInstance();
            app.Startup();
            app.ExecuteCommandLineArgs(args);

            // UIMediator must be a ShellWindow, or the cast throws.
            ZmtMainViewModel main = ZmtMainViewModel.GetInstance();
            ((ShellWindow)app.UIMediator).Run(main, main.Commands);
        }
    }
}
