using System;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;

namespace AlveFen.Product.Zonemeter.Controller
{
    /// <summary>
    /// The class ZmtCalculationStepCommand is the command for edit a list of ZmtCalculationSteps. It realises the Model-View-Controller-Pattern.
    /// </summary>
    /// <remarks>
    /// On creating the class, the Command is added to the AppMainViewModel. The methods are called by the base class RichCommand. Please see also interface IMvcCommand.
    /// Naming Convention: <br/>
    /// Any command has a key. The key should contain the convention and it should be unique.
    /// The name of the key start with an underline and the short name of the class. 
    /// Then the name should named to it's meaning. At the end contain a 'New', if the command ist for create a new 
    /// sub-value. The name of the it's key-constant has the prefix 'Cmd'.<br/>
    /// Example:<br/>
    /// public const string CmdCalculationStepNew = "CmdCalculationStepNew";<br/>
    /// The class ZmtCalculationStepCommand has nore targetObject, so it uses the method RichCommand.FindTargetObjectThroughMvcContext to
    /// find the target. To create a new Calculation-Step, it sets the TargetCalculation to the Targetobject.
    /// Refernce to interface IMvcCommand.<example>Fo example:<br/>
    /// <code>
    /// public class ExampleCommand : IMvcCommand { ... }
    /// </code>
    /// or see the example for <see cref="RichCommand"/>
    /// </example>
    /// </remarks>
    public class ZmtCalculationStepCommand : ZmtBaseCommand
    {
        #region CommandKey
        /// <summary>
        /// The key for inserting of a command to create a new ZmtCalculationStep.
        /// </summary>
        public const string CmdCalculationStepNew = "CmdCalculationStepNew";
        /// <summary>
        /// The key for inserting of a command to delete the ZmtCalculationStep.
        /// </summary>
        public const string CmdCalculationStepDelete = "CmdCalculationStepDelete";
        #endregion //CommandKey

        /// <summary>
        /// Create a new instance of the ZmtCalculationStepCommand class.
        /// </summary>
        /// <param name="key">The key of the command.</param>
        /// <param name="targetStep">The target Step.</param>
        public ZmtCalculationStepCommand(string key, ZmtCalculationStep targetStep = null) : base(key)
        {
            // A null targetStep leaves TargetObject empty, so TargetStep and TargetCalculation are
            // resolved from the current selection each time they are read.
            this.TargetObject = targetStep;
        }

        /// <summary>
        /// The target <see cref="ZmtCalculationStep"/>.
        /// </summary>
        public ZmtCalculationStep TargetStep
        {
            get { 
                var step = this.TargetObject as ZmtCalculationStep;
                // An explicit target always wins. Otherwise the single selected step is used, and
                // the result is null when there is no context or no such selection.
                if(step == null && this.MvcContext != null) step = this.MvcContext.Selected.SelectSingle<ZmtCalculationStep>(typeof(ZmtPlot));
                return step;
            }
        }
        /// <summary>
        /// The target <see cref="ZmtCalculation"/>.
        /// </summary>
        public ZmtCalculation TargetCalculation
        {
            get {
                var calculationStep = this.TargetStep;
                if (calculationStep == null)
                {
                    // MvcContext is not checked here, so this branch relies on callers such as
                    // DoCanExecute having already confirmed a context.
                    return (this.MvcContext.Selected.SelectSingle<ZmtCalculation>(typeof(ZmtPlot)));
                }
                // When a step is known, its own calculation is returned even if a different
                // calculation is selected.
                return calculationStep.ParentCalculation;
            }
        }
        /// <summary>
        /// Registers the commands in the CommandSet.
        /// </summary>
        /// <param name="commandSet">Any commandSet.</param>
        public static void Register(MvcCommandSet commandSet)
        {
            // Both commands are registered without a target, so they always act on whatever is
            // selected when they run.
            commandSet.Add(new ZmtCalculationStepCommand(ZmtCalculationStepCommand.CmdCalculationStepNew));
            commandSet.Add(new ZmtCalculationStepCommand(ZmtCalculationStepCommand.CmdCalculationStepDelete));
        }
        /// <summary>
        /// The DoCanExecute method ist called from the base class to verify if the command is executable.
        /// </summary>
        /// <returns>It returns true if it may to executable, otherwise false.</returns>
        protected override bool DoCanExecute()
        {
            if (this.MvcContext == null) return false;
            switch (this.Key)
            {
                // New needs only a calculation, found directly or through a selected step. Delete
                // needs an actual step.
                case CmdCalculationStepNew: return (this.TargetCalculation != null);
                case CmdCalculationStepDelete: return (this.TargetStep != null);
                default: return false;
            }
        }

        /// <summary>
        /// The DoExecute method is called from the base class to excecute the the command.
        /// </summary>
        protected override void DoExecute()
        {
            switch (this.Key)
            {
                case CmdCalculationStepNew:
                    int position = -1;
                    // The new step goes directly after the target step. For example, a target at
                    // index 2 gives position 3. With no target step, -1 is passed on unchanged.
                    if (this.TargetStep != null) position = this.TargetCalculation.Steps.IndexOf(this.TargetStep) + 1;
                    // Selecting the inserted step means later commands that read the selection see
                    // the new step.
                    MvcContext.Select(MvcContext.MetaSession.InsertReferenceInstance<ZmtCalculationStep>(this.TargetCalculation, null, position));
                    break;
                case CmdCalculationStepDelete:
                    // This relies on DoCanExecute having confirmed a step. Without one, TargetStep
                    // is null and Delete fails.
                    this.TargetStep.Delete();
                    break;
            }
        }
    }
}
