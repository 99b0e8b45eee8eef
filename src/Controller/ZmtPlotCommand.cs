/*
 * Sets the project's plot mode, with one command per ZmtPlotMode value whose key is "CmdPlotMode"
 * followed by the value's name. The key is parsed back to a mode when checking, enabling and
 * executing. A command shows as checked when its mode is the current one.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Model;
using System;

namespace AlveFen.Product.Zonemeter.Controller
{
    public class ZmtPlotCommand : ZmtBaseCommand
    {
        private const string prefix = "CmdPlotMode";

        public ZmtPlotCommand(string key) : base(key) { }

        public override bool IsChecked
        {
            get
            {
                ZmtPlotMode mode;
                return TryCommandKeyToMode(Key, out mode) &&
                       ProjectContext != null && ProjectContext.PlotMode == mode;
            }
        }

        public static string ModeToCommandKey(ZmtPlotMode mode) => prefix + mode.ToString();

        /// <summary>
        /// Strips the prefix and parses the rest as a ZmtPlotMode. A key shorter than the prefix
        /// makes Substring throw instead of returning false.
        /// </summary>
        public static bool TryCommandKeyToMode(string key, out ZmtPlotMode mode)
        {
            return Enum.TryParse(key.Substring(prefix.Length), out mode);
        }

        public static void Register(MvcCommandSet commandSet)
        {
            foreach (var mode in (ZmtPlotMode[])Enum.GetValues(typeof(ZmtPlotMode)))
            {
                commandSet.Add(new ZmtPlotCommand(ModeToCommandKey(mode)));
            }
        }

        /// <summary>
        /// Refreshes this command's state only while UIDispatcher.IdleCount is at most 10.
        /// </summary>
        protected override bool NeedsRefresh()
        {
            return UIDispatcher.IdleCount <= 10;
        }

        protected override bool DoCanExecute()
        {
            if (ProjectContext == null)
                return false;

            ZmtPlotMode mode;
            if (TryCommandKeyToMode(Key, out mode))
                return true;

            return false;
        }

        protected override void DoExecute()
        {
            ZmtPlotMode mode;
            if (TryCommandKeyToMode(Key, out mode))
                ProjectContext.PlotMode = mode;
        }
    }
}
