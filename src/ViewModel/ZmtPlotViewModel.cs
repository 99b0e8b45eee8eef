/*
 * Presents one plot to the view and keeps the plot's drawing parts (scale, raster, rulers, plot
 * graphics and dimension overlay) in step with the model. The class observes plot objects, layers
 * and calculations, filtering object and layer events to this plot before updating the bound child
 * lists and the graphics. OnCreate builds the drawing parts, wires the event handlers and copies
 * the project's master scale once. Later master-scale changes flow into the local scale, whose
 * Changed event refreshes fields, sets, rulers, raster and graphics; Width or Height changes take
 * the same refresh path. OnDestroy detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AlveFen.Common;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Graphics;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.ViewModel
{
	public class ZmtPlotViewModel: RichViewModel, IMvcObserver<ZmtPlotObject>, IMvcObserver<ZmtPlotLayer>, IMvcObserver<ZmtCalculation>
	{
		void IMvcObserver<ZmtPlotObject>.Update(ZmtPlotObject observable, MvcObservableStatus status, object details)
		{
			// Observers receive events for objects of every plot, so only objects whose parent is
			// this plot are applied.
			if(observable.ParentPlot==Observable)
			{
				// The comparer keeps the "Objects" list ordered by name.
				UpdateWithSelection<ZmtPlotObjectViewModel>("Objects", "SelectedObjects", observable, status, details, (x, y)=>string.Compare(x.Name, y.Name));
				Graphics.UpdateObject(observable, status);
			} // if
		} // void

		void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable, MvcObservableStatus status, object details)
		{
			if(observable.ParentPlot==Observable)
				UpdateWithSelection<ZmtPlotLayerViewModel>("Layers", "SelectedLayers", observable, status, details, (x, y)=>x.Position-y.Position);
		} // void

		void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable, MvcObservableStatus status, object details)
		{
			// Other statuses are ignored for calculations.
			if(status==MvcObservableStatus.Updated
			|| status==MvcObservableStatus.Inserted || status==MvcObservableStatus.Removed)
				Graphics.UpdateCalculation(observable);
		} // void

		public GphScale MasterScale { get; private set; }

		public GphScale Scale { get; private set; }

		public GphRaster Raster { get; private set; }

		public GphRuler TopRuler { get; private set; }

		public GphRuler LeftRuler { get; private set; }

		public ZmtGphPlot Graphics { get; private set; }

		public GphObjectList RasterAndGraphics { get; private set; }

		public GphObjectList GraphicsAndDimensions { get; private set; }

		/// <summary>
		/// Flattens the calculations of all layers, ordered by attached object name and then by
		/// layer position; a missing object or layer yields a null key.
		/// </summary>
		public IEnumerable<object> Calculations
		{
			get
			{
				return GetChildren("Layers")
					.SelectMany(layer=>layer.GetChildren("Calculations"))
					.OrderBy(calculation=>calculation.AsDynamic.AttachedObject?.Name)
					.ThenBy(calculation=>calculation.AsDynamic.ParentLayer?.Position);
			} // get
		} // property

		protected override void OnCreate()
		{
			base.OnCreate();
			ZmtPlot plot=(ZmtPlot)Observable;

			Scale=new GphScale();
			Raster=new GphRaster();
			Graphics=new ZmtGphPlot(plot);
			TopRuler=new GphRuler();
			LeftRuler=new GphRuler();
			RasterAndGraphics=new GphObjectList(null);
			RasterAndGraphics.Add(Raster);
			RasterAndGraphics.Add(Graphics);

			// The dimension overlay measures the point sets of the plot's objects on all four
			// sides.
			GphDimensionSet dimension=new GphDimensionSet(GphPosition.Left|GphPosition.Top|GphPosition.Right|GphPosition.Bottom);
			dimension.MultipleObjects=plot.Objects.Select(o=>o.Points);
			GraphicsAndDimensions=new GphObjectList(null);
			GraphicsAndDimensions.Add(Graphics);
			GraphicsAndDimensions.Add(dimension);

			// Reported display size is the plot size plus the scale origin margin, converted by
			// the scale.
			RegisterValueInjection("DisplayWidth", (p, v)=>Scale.ConvertSize(p.Width+Scale.Origin.X));
			RegisterValueInjection("DisplayHeight", (p, v)=>Scale.ConvertSize(p.Height+Scale.Origin.Y));

			RegisterSingleSelectInjection("SelectedObject", "SelectedObjects");
			RegisterSingleSelectInjection("SelectedLayer", "SelectedLayers");

			PropertyChanged+=OnPropertyChanged;
			Scale.Changed+=OnScaleChanged;

			// The parent must be a ZmtProjectViewModel, or the cast throws; the call on the
			// next-but-one line applies its scale once before any change event arrives.
			MasterScale=((ZmtProjectViewModel)Parent).Scale;
			MasterScale.Changed+=OnParentScaleChanged;
			OnParentScaleChanged(MasterScale);
		} // void

		protected override void OnDestroy()
		{
			PropertyChanged-=OnPropertyChanged;
			Scale.Changed-=OnScaleChanged;
			MasterScale.Changed-=OnParentScaleChanged;
			base.OnDestroy();
		} // void

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case "Width":
				case "Height":
					// The handler is detached during the refresh so property notifications raised
					// by UpdateFields don't re-enter it.
					PropertyChanged-=OnPropertyChanged;
					RefreshDimensions();
					UpdateFields(true);
					RefreshGraphics();
					PropertyChanged+=OnPropertyChanged;
					break;
				default: break;
			} // switch
		} // void

		private void RefreshDimensions()
		{
			// The origin offset is added so rulers and raster also cover the margin before the
			// plot starts.
			Double width=AsDynamic.Width+Scale.Origin.X;
			Double height=AsDynamic.Height+Scale.Origin.Y;
			TopRuler.Init(GphPosition.Top, width, 30, Scale);
			LeftRuler.Init(GphPosition.Left, height, 30, Scale);
			Raster.Width=width;
			Raster.Height=height;
		} // void

		private void RefreshGraphics()
		{
			TopRuler.Refresh();
			LeftRuler.Refresh();
			Graphics.Refresh();
		} // void

		private void OnParentScaleChanged(object sender)
		{
			GphScale scale=sender as GphScale;
			// The three assignments are batched between BeginChange and EndChange; the finally
			// block ends the batch even if an assignment throws.
			Scale.BeginChange(MetaUsage.External);
			try
			{
				Scale.UnitDistance=scale.UnitDistance;
				Scale.UnitSize=scale.UnitSize;
				// The margin is five units, e.g. UnitSize 10 gives Origin (50, 50).
				Double value=Scale.UnitSize*5;
				Scale.Origin=new DoublePoint(value, value);
			} // try
			finally
			{
				Scale.EndChange();
			} // finally
		} // void

		private void OnScaleChanged(object sender)
		{
			// Fields and sets are updated before RefreshDimensions reads Width and Height for the
			// rulers and raster, and the graphics are redrawn last.
			UpdateFields(true);
			UpdateAllSets(true);
			RefreshDimensions();
			RefreshGraphics();
		} // void
	} // class
} // namespace
