using System;
using System.IO;
using System.Linq;
using AlveFen.Common.Shell;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.Model;
using AlveFen.Product.Zonemeter.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlveFen.Product.Zonemeter.Tests
{
    /// <summary>
    /// Runs the program as its start joins it (one application for all tests), with the shell's actions
    /// typed as a user types them; each test begins with no project open.
    /// </summary>
    public abstract class ZmtTestBase
    {
        /// <summary>
        /// One application is shared by all tests, and with it the open projects. That shared state
        /// is why the tests run one after another.
        /// </summary>
        protected static readonly ZmtAppController App;
        protected readonly StringWriter Output = new StringWriter();
        protected ShellWindow Shell;

        static ZmtTestBase()
        {
            // Points the XDG config directory at a folder for this test process, so whatever looks
            // it up gets a separate folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "zmt-tests-" + Environment.ProcessId));
            App = ZmtAppController.GetInstance();
            // Startup runs with a shell that has no input and discards its output.
            App.UIMediator = new ShellWindow(new StringReader(""), TextWriter.Null);
            App.Startup();
        }

        protected ZmtTestBase()
        {
            // Answers no to the save question of up to 20 projects left by an earlier test. The
            // empty answers that follow keep unused no's from reaching the test's own dialogs.
            Answer(string.Concat(Enumerable.Repeat("no\n", 20)));
            ZmtProjectContext.CloseAll();
            Answer("");
        }

        protected static ZmtMainViewModel Main => ZmtMainViewModel.GetInstance();
        protected static ZmtProjectContext Current => App.DeployContext.Selected.Select<ZmtProjectContext>().SingleOrDefault();
        protected static ZmtPlot Plot => Current.Project.Plots.Single();

        /// <summary>The answers the user will type to the dialogs, one per line.</summary>
        protected void Answer(string answers)
        {
            // A new shell each time, so any earlier answers not yet read are dropped.
            Shell = new ShellWindow(new StringReader(answers), Output);
            App.UIMediator = Shell;
            Shell.Attach(Main, Main.Commands);
        }

        /// <summary>Types the actions and returns what the window printed.</summary>
        protected string Do(params string[] actions)
        {
            // Cleared so the returned text holds only what these actions printed.
            Output.GetStringBuilder().Clear();
            foreach (var action in actions) Shell.Do(action);
            return Output.ToString();
        }

        protected string DrawPolygon(params int[] xy)
        {
            Do("CmdPlotModeInsertPolygon");
            for (int i = 0; i < xy.Length; i += 2) Do($"click {xy[i]} {xy[i + 1]}");
            // Clicking the first point again closes the polygon.
            return Do($"click {xy[0]} {xy[1]}");
        }
    }
}
