using System;
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.ViewModel
{
    /// <summary>
    /// The view model of a project page: unit settings and scale, a page for each plot, and the navigation
    /// between the plot page and the print preview.
    /// </summary>
    public class ZmtProjectViewModel : RichViewModel, IMvcObserver<ZmtProject>, IMvcObserver<ZmtPlot>
    {
        public MvcViewModelNavigation Navigation { get; private set; }

        /// <summary>
        /// The scale of the project, following its unit settings.
        /// </summary>
        public GphScale Scale { get; private set; }

        private ZmtProjectContext ProjectContext => (ZmtProjectContext)Observable;

        /// <summary>
        /// Every project notification, not only Updated, resets the scale.
        /// </summary>
        void IMvcObserver<ZmtProject>.Update(ZmtProject observable, MvcObservableStatus status, object details)
        {
            ZmtUnitSettings settings = observable.UnitSettings;
            Scale.BeginChange(MetaUsage.External);
            try
            {
                Scale.UnitSize = settings.ScaleSize;
                // ScaleSize × unit length in millimetres × dividend / divisor. For example, 10 × 1
                // m (1000) × 1 / 100 = 100.
                Scale.UnitDistance = settings.ScaleSize * settings.SizeUnit.Meters * 1000 * settings.ScaleDividend / settings.ScaleDivisor;
            }
            finally
            {
                Scale.EndChange();
            }

            // a selected project brings its page to the front
            if (status == MvcObservableStatus.Updated && MvcContext.Selected.Contains(observable))
                ZmtAppController.GetInstance().DeployContext.Select(ProjectContext);
        }

        void IMvcObserver<ZmtPlot>.Update(ZmtPlot observable, MvcObservableStatus status, object details)
        {
            // The comparer treats all plots as equal, so it imposes no order on them.
            UpdateWithSelection<ZmtPlotViewModel>("Plots", "SelectedPlots", observable, status, details, (x, y) => 0);

            // When the first plot content arrives and no page is shown yet, the plot page opens.
            if (status == MvcObservableStatus.ContentInserted && Navigation.Current == null)
                Navigation.NavigateChild(typeof(ZmtPlotViewModel), false);
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            Navigation = new MvcViewModelNavigation(this);
            Scale = new GphScale();

            // One entry for every SizeUnitId value.
            UpdateSet("SizeUnits", Enum.GetValues(typeof(SizeUnitId)).Cast<SizeUnitId>().Select(SizeUnit.GetSizeUnitById));

            RegisterValueInjection("FileName", (p, v) => ProjectContext.FileName);
            RegisterValueInjection("UnitSettings", (p, v) => ProjectContext.Project?.UnitSettings);
            RegisterValueInjection("Scale", (p, v) => Scale.ToString());
        }
    }
}
