/*
 * Sets a default output template on creation and registers the parent view model as the value
 * injected for "PrintDataContext".
 */
using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.Common.Shell;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Product.Zonemeter.ViewModel
{
    public class ZmtPrintViewModel : RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            AsDynamic.TemplateFileName = "Output/Default.xaml";
            // The lambda ignores both arguments, so every request for this injection yields the
            // current Parent.
            RegisterValueInjection("PrintDataContext", (p, v) => Parent);
        }

    }

}
