/*
 * Checks the area, perimeter and volume calculations that each drawn polygon gets in the plot's
 * first layer, including units, decimals and depth. It also covers the subtraction steps that take
 * another object's value off a calculation, how steps are added and deleted, how they recompute
 * when objects move or are deleted, and how unit settings drive the scale and the snapping raster.
 * Every test starts from a new document holding a 20×10 polygon and a 10×10 polygon, with the
 * first calculation selected.
 */
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.Product.Zonemeter.Model;
using Xunit;

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>Calculation values, steps, units and scale.</summary>
    public class CalculationTests : ZmtTestBase
    {
        /// <summary>
        /// Path of the first polygon's calculation, used in shell actions such as set and run.
        /// </summary>
        const string Calculation = "Layers/1/Calculations/1";

        public CalculationTests()
        {
            Do("CmdDocumentNew");
            DrawPolygon(0, 0, 20, 0, 20, 10, 0, 10);
            DrawPolygon(30, 0, 40, 0, 40, 10, 30, 10);
            // Cutting the last two characters leaves "Layers/1/Calculations", so this selects
            // calculation 1, which the step commands in the tests then act on.
            Do("select " + Calculation.Substring(0, Calculation.Length - 2) + " 1");
        }

        static ZmtPlotLayer Layer => Plot.Layers.First();
        static ZmtCalculation First => Layer.Calculations.First();

        [Fact]
        public void EachPolygonHasAnAreaCalculationInTheLayerShownWithItsFields()
        {
            // The calculations follow drawing order, one per polygon, and all of them default to
            // Area.
            Assert.Equal(new[] { "Polygon 1", "Polygon 2" }, Layer.Calculations.Select(c => c.AttachedObject.Name));
            Assert.All(Layer.Calculations, c => Assert.Equal(ZmtCalculationType.Area, c.CalculationType));
            string window = Do("CmdPlotModeMove");
            // The 20×10 rectangle gives 200, shown with the default two decimals; ResultVisible
            // stays False while there are no steps.
            Assert.Contains("1. AttachedObject=Polygon 1, CalculationType=Area, SizeUnitId=Meter, Decimals=2, Value=200.00, Result=200.00, "
                + "CalculationTypeName=Area, AttachedObjectName=Polygon 1, SizeUnit=Meter², ResultVisible=False", window);
            // The numbered lists give the choices for type, operator and unit, so Perimeter is the
            // third type and Minus the second operator.
            Assert.Contains("3. Id=Perimeter, Name=Perimeter", window);
            Assert.Contains("2. Id=Minus, Name=Minus", window);
            Assert.Contains("2. DisplayText=Centimeter", window);
        }

        [Fact]
        public void TypeUnitDecimalsAndDepthChangeTheValue()
        {
            Do($"set {Calculation} CalculationType Perimeter");
            // The perimeter is 20+10+20+10 = 60 m, which is 6000 cm once the unit is Centimeter,
            // and 0 decimals drops the ".00".
            Assert.Equal(60, First.Value);
            Do($"set {Calculation} SizeUnitId Centimeter", $"set {Calculation} Decimals 0");
            Assert.Contains("Value=6000, Result=6000, CalculationTypeName=Perimeter", Do("CmdPlotModeMove"));
            Do($"set {Calculation} CalculationType Volume", "set Objects/1 Depth 1.5");
            // Volume is the 200 area times a depth of 1.5, which is 300 m³ or 300e6 cm³ while the
            // unit is still Centimeter.
            Assert.Equal(300e6, First.Value, 3);
            Assert.Contains("SizeUnit=Meter³", Do($"set {Calculation} SizeUnitId Meter"));
        }

        [Fact]
        public void AMinusStepSubtractsItsObjectAndStepsFollowTheirCommands()
        {
            Do("CmdCalculationStepNew");
            var step = First.Steps.Single();
            // A new step becomes selected straight away.
            Assert.True(Current.Selected.Contains(step));
            // Setting a Minus operator makes the result shown beside the value.
            Assert.Contains("ResultVisible=True", Do($"set {Calculation}/Steps/1 Operator Minus"));
            // Choice 1 resolves to Polygon 2, because the calculation's own Polygon 1 cannot be
            // assigned.
            Do($"set {Calculation}/Steps/1 Object 1");
            Assert.Equal("Polygon 2", step.Object.Name);
            // 200 − 100 = 100.
            Assert.Equal(100, First.Result);
            Assert.Contains("Value=200.00, Result=100.00", Do("CmdPlotModeMove"));

            // Commands run on a step add or delete steps in that step's calculation.
            Do($"run {Calculation}/Steps/1 CmdCalculationStepNew");
            Assert.Equal(2, First.Steps.Count());
            Do($"run {Calculation}/Steps/2 CmdCalculationStepDelete");
            Assert.Same(step, First.Steps.Single());
            Do($"select {Calculation}/Steps 1", "CmdCalculationStepDelete");
            Assert.Empty(First.Steps);
        }

        [Fact]
        public void AStepNewGoesAfterTheSelectedStep()
        {
            Do("CmdCalculationStepNew", "CmdCalculationStepNew");
            var second = First.Steps.Last();
            // The new step goes after step 1, so the step that was last stays last and there are
            // three steps.
            Do($"select {Calculation}/Steps 1", "CmdCalculationStepNew");
            Assert.Same(second, First.Steps.Last());
            Assert.Equal(3, First.Steps.Count());
        }

        [Fact]
        public void AStepCanTakeNeitherTheOwnObjectNorOneOfAnotherStep()
        {
            Do("CmdCalculationStepNew", "CmdCalculationStepNew");
            var steps = First.Steps.ToList();
            var objects = Plot.Objects.ToList();
            // A step may not take its calculation's own object, and it may not take an object that
            // another step already holds.
            Assert.False(steps[0].CanAssignObject(objects[0]));
            Assert.True(steps[0].CanAssignObject(objects[1]));
            Do($"set {Calculation}/Steps/1 Object 1");
            Assert.False(steps[1].CanAssignObject(objects[1]));
            Assert.Contains("          Steps:\n            1. Object=Objects/2", Do("CmdPlotModeMove").Replace("\r", ""));
        }

        [Fact]
        public void MovingRecomputesAndDeletingRemovesCalculationsAndSteps()
        {
            Do("CmdCalculationStepNew", $"set {Calculation}/Steps/1 Object 1", $"set {Calculation}/Steps/1 Operator Minus");
            // Dragging Polygon 2 by 10 leaves its area at 100, so the result stays at 100.
            Do("press 35 5", "release 35 15");
            Assert.Equal(100, First.Result);
            // Dragging the vertex 40;20 to 40;30 makes Polygon 2 a trapezoid with sides 20 and 10
            // over a width of 10, so its area is 150 and the result is 200 − 150.
            Do("press 40 20", "release 40 30");
            Assert.Equal(200 - 150, First.Result);
            var second = Plot.Objects.Last();
            // Deleting the subtracted object removes its own calculation and the step that used
            // it, so the result falls back to 200.
            Do("select Objects 2", "CmdPlotObjectDelete");
            Assert.DoesNotContain(Layer.Calculations, c => c.AttachedObject == second);
            Assert.Equal(200, First.Result);
        }

        [Fact]
        public void APolygonWithCrossingEdgesIsNotValid()
        {
            // These points form a bow-tie whose edges cross.
            DrawPolygon(40, 0, 60, 0, 40, 10, 60, 10);
            Assert.False(Plot.Objects.Last().IsValid);
            Assert.True(Plot.Objects.First().IsValid);
            // A repeated point also makes a point list invalid.
            Assert.False(new[] { new DoublePoint(0, 0), new DoublePoint(1, 0), new DoublePoint(1, 0) }.IsValid(12));
        }

        [Fact]
        public void TheSelectedCalculationColoursItsObjectAndSteps()
        {
            Do("CmdCalculationStepNew", $"set {Calculation}/Steps/1 Object 1", $"set {Calculation}/Steps/1 Operator Minus");
            string window = Do("CmdPlotModeMove");
            // The selected calculation's own object and its step's object are drawn in two
            // different colours.
            Assert.Contains("polygon 0;0 20;0 20;10 0;10 color 008000", window);
            Assert.Contains("polygon 30;0 40;0 40;10 30;10 color 000080", window);
        }

        [Fact]
        public void UnitSettingsDriveTheScaleAndTheValues()
        {
            Assert.Contains("DisplayWidth=3000", Do("CmdPlotModeMove"));
            // Raising the scale divisor to 100 halves the display width from 3000 to 1500.
            string window = Do("set .. UnitSettings.ScaleDivisor 100");
            Assert.Contains("Scale=10 : 100", window);
            Assert.Contains("DisplayWidth=1500", window);
            Assert.Contains("ruler Top 0..150, a tick each 10 (1500 on screen)", window);
            Do("set .. UnitSettings.SizeUnitId Centimeter");
            // 0.02 is 200 cm² expressed in m².
            Assert.Equal(0.02, First.Value, 6);
            // With a raster of 5, the clicks snap to 30;0, 40;0 and 40;5, and the last click on
            // the first point closes the polygon.
            Do("set .. UnitSettings.ScaleRaster 5", "CmdPlotModeInsertPolygon", "click 31 2", "click 41 2", "click 41 7", "click 31 2");
            Assert.Equal("30;0 40;0 40;5", string.Join(" ", Plot.Objects.Last().Points));
        }
    }
}
