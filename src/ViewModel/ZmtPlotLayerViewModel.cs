/*
 * Keeps a plot layer's view model in step with its model: updates to the layer refresh its own
 * fields, and changes to that layer's calculations are merged into a Calculations list that is
 * kept ordered, along with its selection.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.ViewModel {
    public class ZmtPlotLayerViewModel : RichViewModel,
        IMvcObserver<ZmtPlotLayer>, IMvcObserver<ZmtCalculation> {

        void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable,
                MvcObservableStatus status, object details) {
            // Only Updated notifications for this view model's own layer trigger a refresh; other
            // statuses and other layers are ignored.
            if (ReferenceEquals(observable, Observable) &&
                status == MvcObservableStatus.Updated) {
                UpdateFields(false);
            }
        }

        void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable,
                MvcObservableStatus status, object details) {
            // Calculations whose parent is a different layer are skipped.
            if (ReferenceEquals(observable.ParentLayer, Observable)) {
                UpdateWithSelection<ZmtCalculationViewModel>("Calculations",
                    "SelectedCalculations", observable, status, details,
                    (dynamic x, dynamic y) => {
                        // A view model with no attached calculation compares as equal to any
                        // other.
                        if (x.AttachedObject == null || y.AttachedObject == null) {
                            return 0;
                        }
                        // Orders by ascending Position, so a negative difference places x before
                        // y.
                        return (int)(x.AttachedObject.Position - y.AttachedObject.Position);
                    });
            }
        }

        protected override void OnCreate() {
            base.OnCreate();

            RegisterSingleSelectInjection("SelectedCalculation",
                "SelectedCalculations");
        }

    }
}
