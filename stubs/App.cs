// Stand-in for the AlveFen framework's application layer (AppController, AppActivation, IUIMediator,
// RecentDocuments), written from the product's calls; not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlveFen.Common.Shell;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.App
{
    public interface IUIMediator
    {
        string ApplicationPath { get; }
        string GetResourceString(string key, string def = null);
        void RefreshAll();
        void ShowHelp();
        void ShowMessage(string message);
        void ApplicationExit();
        void ApplicationBringToFront();
        bool OpenFile(string description, string extension, out string fileName);
        bool SaveFile(string description, string extension, out string fileName);
        bool ConfirmMessage(string title, string message, out bool cancel);
    }

    /// <summary>The application: its session, its context of open documents and its user interface.</summary>
    public class AppController
    {
        protected static AppController instance;

        protected AppController() { }

        public static AppController GetInstance() => instance;

        public MetaSession MetaSession { get; private set; }
        public MvcContext MvcContext { get; private set; }
        /// <summary>The user interface; the console shell unless one was handed in before Startup.</summary>
        public IUIMediator UIMediator { get; set; }
        public string AppName { get; protected set; }
        public string AppPrefix { get; protected set; }
        public string AppFileExtension { get; protected set; }
        public Version AppFileVersion { get; protected set; }
        public AppActivation Activation { get; protected set; }
        protected virtual string PrivateKey => null;

        public virtual void Startup() => Initialize();

        protected virtual void Initialize()
        {
            MetaSession ??= new MetaSession();
            MvcContext ??= new MvcContext(MetaSession, false, false);
            UIMediator ??= new ShellWindow(Console.In, Console.Out);
        }

        public virtual bool ExecuteCommandLineArgs(string[] parameter) => false;
        public virtual bool CanShutdown() => true;
        public virtual void Shutdown() { }
    }

    /// <summary>
    /// The licence check. No licence can be had or validated here (there is no key and no licence server),
    /// so the product always runs as the evaluation version.
    /// </summary>
    public class AppActivation
    {
        public AppActivation(string privateKey, object licence, int firstYear, int lastYear, int version) { }

        public bool IsEvaluation => true;

        public void ShowMessageNoEvaluationFeature() =>
            AppController.GetInstance().UIMediator.ShowMessage("This feature is not available in the evaluation version.");
    }

    /// <summary>The documents opened last, newest first, kept between runs in the user's settings folder.</summary>
    public class RecentDocuments
    {
        static readonly RecentDocuments instance = new RecentDocuments();
        Action<string> open;
        int max;

        public static RecentDocuments GetInstance() => instance;

        public List<string> Items { get; } = new List<string>();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), AppController.GetInstance().AppName, "RecentDocuments.txt");

        public void Initialize(Action<string> open, int max)
        {
            this.open = open;
            this.max = max;
            Items.Clear();
            if (File.Exists(FilePath)) Items.AddRange(File.ReadAllLines(FilePath).Where(l => l.Length > 0).Take(max));
        }

        public void Add(string path)
        {
            Items.Remove(path);
            Items.Insert(0, path);
            if (Items.Count > max) Items.RemoveRange(max, Items.Count - max);
        }

        public void Open(string path) => open(path);

        public void Finish()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Items);
        }
    }
}
