/*
 * Application controller that holds the app's identity, its startup and shutdown steps and its
 * command-line handling. GetInstance creates the single instance on first call. Initialize fills
 * in the name, prefix, file extension and activation data before the base initialization runs.
 * Startup creates the main view model and wires recent documents to open projects, and shutdown is
 * refused when closing all projects fails.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Zonemeter.Controller;
using AlveFen.Product.Zonemeter.ViewModel;
using System;

namespace AlveFen.Product.Zonemeter
{
    public class ZmtAppController : AppController
    {
        protected ZmtAppController() { }

        public MvcContext DeployContext => base.MvcContext;

        protected override string PrivateKey => "YOUR-PRIVATE-KEY";

        public static new ZmtAppController GetInstance()
        {
            if (instance == null)
                instance = new ZmtAppController();

            if (!instance.GetType().IsAssignableFrom(typeof(ZmtAppController)))
                throw new InvalidOperationException("Invalid AppObject-Instance!");

            return (ZmtAppController)instance;
        }

        public override void Startup()
        {
            base.Startup();
            ZmtMainViewModel.GetInstance();

            RecentDocuments.GetInstance().Initialize((s) =>
            {
                new ZmtProjectContext().OpenFromFile(s);
            }, 10);
        }

        /// <summary>
        /// Returns what ZmtProjectContext.CloseAll returns, so a false result there blocks the
        /// shutdown.
        /// </summary>
        public override bool CanShutdown()
        {
            return ZmtProjectContext.CloseAll();
        }

        public override void Shutdown()
        {
            RecentDocuments.GetInstance().Finish();
            base.Shutdown();
        }

        public override bool ExecuteCommandLineArgs(string[] parameter)
        {
            bool executed = base.ExecuteCommandLineArgs(parameter);
            foreach (var p in parameter)
            {
                // Arguments ending in "." plus AppFileExtension, such as "plan.zmp", are opened as
                // projects once the main view model exists. The result is true if the base handled
                // the arguments or any file was opened.
                if (p.EndsWith("." + ZmtAppController.GetInstance().AppFileExtension))
                {
                    ZmtMainViewModel.GetInstance();
                    new ZmtProjectContext().OpenFromFile(p);
                    executed = true;
                }
            }
            // The window is brought to the front whether or not anything was opened.
            UIMediator.ApplicationBringToFront();
            return executed;
        }

        protected override void Initialize()
        {
            AppName = "ZONEmeter";
            AppPrefix = "Zmt";
            AppFileExtension = "zmp";
            AppFileVersion = new Version("1.5");
            Activation = new AppActivation(PrivateKey, null, 2014, 2019, 1);
            base.Initialize();
        }
    }
}
