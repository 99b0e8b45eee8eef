/*
 * Gives a plot-object view model a "SizeUnit" value, read from its parent project's unit settings.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
namespace AlveFen.Product.Zonemeter.ViewModel
{
    public class ZmtPlotObjectViewModel : RichViewModel
    {
       

        protected override void OnCreate()
        {
            base.OnCreate();

            // The lambda reads the size unit id from the current Observable when invoked, not at
            // registration.
            this.RegisterValueInjection("SizeUnit",
              (p, v) => (this.Observable as ZmtPlotObject).ParentProject.UnitSettings.SizeUnitId, null);
        }
    }
}
