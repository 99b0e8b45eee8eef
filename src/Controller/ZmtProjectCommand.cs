/*
 * Handles the document commands: new, open, close, close all, save, save as, save all and print.
 * New and open always start a fresh ZmtProjectContext. The other commands act on the current
 * ProjectContext or on the static set of contexts. Print has no work of its own and runs the
 * print-preview navigation command.
 */
using AlveFen.FFrx.Mvc;
using System.Linq;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtProjectCommand : ZmtBaseCommand
    {
        public ZmtProjectCommand(string key) : base(key) { }

        /// <summary>
        /// Only the three save commands report that a licence is required; every other key returns
        /// false.
        /// </summary>
        protected override bool LicenceRequired
        {
            get
            {
                switch (Key)
                {
                    case CmdDocumentSave:
                    case CmdDocumentSaveAs:
                    case CmdDocumentSaveAll:
                        return true;
                }
                return false;
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new ZmtProjectCommand(CmdDocumentNew));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentOpen));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentClose));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentCloseAll));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentSave));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentSaveAs));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentSaveAll));
            commandSet.Add(new ZmtProjectCommand(CmdDocumentPrint));
        }

        protected override bool DoCanExecute()
        {
            // New and open run without a project. Every other key needs a ProjectContext, and this
            // check also keeps the switch below from dereferencing null.
            if (Key != CmdDocumentNew && Key != CmdDocumentOpen && ProjectContext == null)
                return false;

            switch (Key)
            {
                case CmdDocumentNew:
                    return true;

                case CmdDocumentOpen:
                    return true;

                case CmdDocumentClose:
                    return ProjectContext.IsActive;

                case CmdDocumentCloseAll:
                    // Close all is enabled only when two or more contexts are open; with a single
                    // one, plain close is enough.
                    return ZmtProjectContext.ProjectContexts.Count() > 1;

                case CmdDocumentSave:
                    return ProjectContext.HaveChanges;

                case CmdDocumentSaveAs:
                    return ProjectContext.IsActive;

                case CmdDocumentSaveAll:
                    // Needs at least one context that has changes and a file path; a changed
                    // project that was never saved to a file does not count.
                    return ZmtProjectContext.ProjectContexts.Where(
                      ct => ct.HaveChanges && !string.IsNullOrEmpty(ct.FilePath)).Count() > 0;

                case CmdDocumentPrint:
                    var cmd = default(MvcCommand);
                    // Print mirrors the print-preview navigation: it is enabled when that command
                    // exists in the set and can execute, so it is disabled, for example, while the
                    // preview page is already current.
                    return CommandSet != null &&
                      CommandSet.TryFindCommand("Navigate",
                        ZmtNavigateCommand.CmdNavigateToPrintPreview, out cmd) &&
                      cmd.CanExecute();

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdDocumentNew:
                    // A new context is created for each new or opened document; the current one is
                    // not reused.
                    new ZmtProjectContext().New();
                    break;

                case CmdDocumentOpen:
                    new ZmtProjectContext().OpenFromFile();
                    break;

                case CmdDocumentClose:
                    ProjectContext.Close();
                    break;

                case CmdDocumentCloseAll:
                    ZmtProjectContext.CloseAll();
                    break;

                case CmdDocumentSave:
                    ProjectContext.Save(true);
                    break;

                case CmdDocumentSaveAs:
                    ProjectContext.SaveToFile(false);
                    break;

                case CmdDocumentSaveAll:
                    ZmtProjectContext.SaveAll();
                    break;

                case CmdDocumentPrint:
                    CommandSet["Navigate"]
                        [ZmtNavigateCommand.CmdNavigateToPrintPreview].Execute();
                    break;
            }
        }
    }
}
