using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Controller;

namespace AlveFen.Product.Zonemeter.ViewModel
{
    /// <summary>
    /// The view model of the main window: a page for each open project, and the commands.
    /// </summary>
    public class ZmtMainViewModel : RichViewModel, IMvcObserver<ZmtProjectContext>
    {
        /// <summary>
        /// Created on the first call to GetInstance and reused afterwards.
        /// </summary>
        private static ZmtMainViewModel instance;

        /// <summary>
        /// Returns the main view model, created on the application's context of open projects.
        /// </summary>
        public static ZmtMainViewModel GetInstance()
        {
            if (instance == null)
                instance = (ZmtMainViewModel)Create(typeof(ZmtMainViewModel), ZmtAppController.GetInstance().DeployContext, null, null);

            return instance;
        }

        /// <summary>
        /// The commands of the application, in groups.
        /// </summary>
        public MvcCommandSets Commands { get; } = new MvcCommandSets();

        /// <summary>
        /// Closes a page; a project page closes its project.
        /// </summary>
        /// <param name="page">The page to close.</param>
        public void ClosePage(MvcViewModel page)
        {
            (page?.Observable as ZmtProjectContext)?.Close();
        }

        void IMvcObserver<ZmtProjectContext>.Update(ZmtProjectContext observable, MvcObservableStatus status, object details)
        {
            // The comparer treats all pages as equal, so it imposes no order on them.
            UpdateWithSelection<ZmtProjectViewModel>("Pages", "SelectedPages", observable, status, details, (x, y) => 0);

            // An updated project that is selected is selected again, but only while it is still
            // active.
            if (status == MvcObservableStatus.Updated && MvcContext.Selected.Contains(observable) && observable.IsActive)
                observable.Select();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Each command class registers into its own named group. ZmtApp hands these groups to
            // the shell.
            ZmtCommonCommand.Register(Commands["Common"]);
            ZmtProjectCommand.Register(Commands["Project"]);
            ZmtNavigateCommand.Register(Commands["Navigate"]);
            ZmtPlotCommand.Register(Commands["Plot"]);
            ZmtPlotLayerCommand.Register(Commands["PlotLayer"]);
            ZmtPlotObjectCommand.Register(Commands["PlotObject"]);
            ZmtPlotPolygonVertexCommand.Register(Commands["PlotPolygonVertex"]);
            ZmtCalculationStepCommand.Register(Commands["CalculationStep"]);
        }
    }
}
