/*
 * Presents a ZmtCalculation to the view layer and keeps its display data in step with changes to
 * the project, plot objects, calculations and calculation steps. OnCreate registers enum-backed
 * sets, sets synchronized with parent view models, and value injections that build display text
 * such as localized names, unit suffixes and rounded numbers. The observer callbacks refresh
 * single fields, re-order the step set, or call RefreshObjects, which rebuilds each step's list of
 * objects it can use. FormatComputedValue is shared by several injections, so they all round to
 * the same Decimals setting.
 */
using System;
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.ViewModel
{
	public class ZmtCalculationViewModel : RichViewModel,
		IMvcObserver<ZmtProject>, IMvcObserver<ZmtPlotObject>,
		IMvcObserver<ZmtCalculation>, IMvcObserver<ZmtCalculationStep>
	{
		void IMvcObserver<ZmtProject>.Update(ZmtProject observable,
			MvcObservableStatus status, object details)
		{
			// Only project updates re-evaluate ValueSizeUnit; other statuses are ignored.
			if (status == MvcObservableStatus.Updated)
				UpdateField("ValueSizeUnit", false);
		}

		void IMvcObserver<ZmtPlotObject>.Update(ZmtPlotObject observable,
			MvcObservableStatus status, object details)
		{
			switch (status)
			{
			// Inserting or removing a plot object changes which objects steps may use, so the step
			// lists are rebuilt; a plain update only refreshes fields.
			case MvcObservableStatus.Inserted:
			case MvcObservableStatus.Removed:
				RefreshObjects(true);
				break;

			case MvcObservableStatus.Updated:
				UpdateFields(true);
				break;
			}
		}

		void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable,
			MvcObservableStatus status, object details)
		{
			// Only calculations on the same ParentLayer as this one trigger a refresh, and step
			// object lists are not reloaded.
			if (status == MvcObservableStatus.Updated &&
				observable.ParentLayer == ((ZmtCalculation)Observable).ParentLayer)
			{
				RefreshObjects(false);
			}
		}

		void IMvcObserver<ZmtCalculationStep>.Update(ZmtCalculationStep observable,
			MvcObservableStatus status, object details)
		{
			if (observable.ParentCalculation == Observable)
			{
				// The comparer returns the Position difference, so steps with positions 3 and 1
				// give 2 and the set is ordered by ascending Position.
				Update("Steps", observable, status, details, delegate(dynamic x, dynamic y) {
					return x.Position - y.Position;
				});
			
				// Runs after the step set has changed, so every step's object list is rebuilt.
				RefreshObjects(true);
			}
			
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			
			UpdateSet("CalculationTypes", Enum.GetValues(typeof(ZmtCalculationType)).Cast<object>());
			
			// Enum values become each item's Observable, so the Id is the enum value itself and
			// the Name is a resource key built from its name, for example
			// "Label_Calculation_Type_Area".
			RegisterValueInjection("CalculationTypes.Id", delegate(object p, object v) {
				return ((dynamic)p).Observable;
			});

			RegisterValueInjection("CalculationTypes.Name", delegate(object p, object v) {
				return AppController.GetInstance().UIMediator.
					GetResourceString("Label_Calculation_Type_" + ((dynamic)p).Observable.ToString());
			});

			RegisterValueInjection("CalculationTypeName", delegate(object p, object v) {
				return AppController.GetInstance().UIMediator.
					GetResourceString("Label_Calculation_Type_" + ((dynamic)p).CalculationType.ToString());
			});
	
			UpdateSet("Operators", Enum.GetValues(typeof(ZmtCalculationOperator)).Cast<object>());
			
			RegisterValueInjection("Operators.Id", delegate(object p, object v) {
				return ((dynamic)p).Observable;
			});

			RegisterValueInjection("Operators.Name", delegate(object p, object v) {
				return ((dynamic)p).Observable.ToString();
			});

			RegisterValueInjection("AttachedObjectName", delegate(object p, object v) {
				return ((dynamic)p).AttachedObject.Name;
			});

			RegisterSynchronizedSet(GetSomeParent<ZmtProjectViewModel>().GetChildren("SizeUnits"), "SizeUnits");

			RegisterValueInjection("SizeUnits.DisplayText", delegate(object p, object v) {
				return AppController.GetInstance().UIMediator.
					GetResourceString("Label_UnitSettings_LengthUnit_" + ((dynamic)p).Id);
			});

			// Appends a superscript to the unit id by calculation type: unit "m" gives "m²" for
			// Area and "m³" for Volume. Other types keep the bare id.
			RegisterValueInjection("SizeUnit", delegate(object p, object v) {
				ZmtCalculation calculation = (ZmtCalculation)Observable;
				string sizeUnit = calculation.SizeUnitId.ToString();
			
				switch (calculation.CalculationType)
				{
				case ZmtCalculationType.Area:
					sizeUnit += "²"; break;

				case ZmtCalculationType.Volume:
					sizeUnit += "³"; break;
				}
				
				return sizeUnit;
			});

			RegisterValueInjection("Value", delegate(object p, object v) {
				return FormatComputedValue(v);
			});

			RegisterValueInjection("Result", delegate(object p, object v) {
				return FormatComputedValue(v);
			});

			RegisterValueInjection("ResultVisible", delegate(object p, object v) {
				// If Steps is null, the lifted comparison null > 0 is false, so the result is
				// hidden both when there are no steps and when Steps is missing.
				return ((dynamic)p).Steps?.Count > 0;
			});

			RegisterSynchronizedSet(GetSomeParent<ZmtPlotViewModel>().GetChildren("Objects"), "Objects");

			// Each plot object's value is computed with this calculation's type and unit, not the
			// object's own, and then formatted like Value and Result.
			RegisterValueInjection("Objects.Value", delegate(object p, object v) {
				ZmtCalculation calculation = (ZmtCalculation)Observable;
				return FormatComputedValue(((dynamic)p).Observable.ComputeValue(
					calculation.CalculationType, calculation.SizeUnitId));
			});

			RegisterValueInjection("Objects.SizeUnit", delegate(object p, object v) {
				return AsDynamic.SizeUnit;
			});
			
			RegisterReferenceInjection("Steps.Object", "Objects", true);
			
			// The command is created only when no value exists yet, so an existing command
			// instance survives later injections.
			RegisterValueInjection("Steps.CmdCalculationStepNew", delegate(object p, object v) {
				return v ?? new ZmtCalculationStepCommand(
					"CmdCalculationStepNew", ((dynamic)p).Observable);
			});

			RegisterValueInjection("Steps.CmdCalculationStepDelete", delegate(object p, object v) {
				return v ?? new ZmtCalculationStepCommand(
					"CmdCalculationStepDelete", ((dynamic)p).Observable);
			});
		}

		/// <summary>
		/// Rounds to Decimals and then prints fixed-point with that many digits, so 3.14159 with
		/// Decimals 2 becomes "3.14".
		/// </summary>
		private string FormatComputedValue(object value)
		{
			int decimals = AsDynamic.Decimals;
			double rounded_value = Math.Round((dynamic)value, decimals);
			return string.Format("{0:F" + decimals + "}", rounded_value);
		}

		private void RefreshObjects(bool reload)
		{
			foreach (MvcViewModel stepViewModel in GetChildren("Steps"))
			{
				ZmtCalculationStep step = stepViewModel.Observable as ZmtCalculationStep;

				UpdateSet("Objects", false);

				if (reload)
				{
					var objects = stepViewModel.GetChildren("Objects");

					// Notifications stay suppressed while the list is cleared and refilled, and
					// the finally block ends suppression even if the filtering throws.
					objects.BeginSuppressNotifications();
					try
					{
						objects.Clear();

						// Copies only the shared Objects entries that this step accepts through
						// CanAssignObject.
						foreach (MvcViewModel o in GetChildren("Objects").Where(o =>
							step.CanAssignObject((ZmtPlotObject)o.Observable)))
						{
							objects.Add(o);
						}
					}
					finally
					{
						objects.EndSuppressNotifications();
					}
				}
			}
		}
	}
}
