// Stand-in for the AlveFen framework's MVC core (contexts, observers, selection, undo, dispatchers, commands),
// written from the product's calls; not the maker's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using AlveFen.Common.App;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;

namespace AlveFen.FFrx.Mvc
{
    public enum MvcObservableStatus { Inserted, ContentInserted, Updated, ContentRemoved, Removed }

    public interface IMvcObserver<T>
    {
        void Update(T observable, MvcObservableStatus status, object details);
    }

    /// <summary>A set of objects of a context (its selection or its visible objects).</summary>
    public class MvcObjectSet : IEnumerable<object>
    {
        readonly List<object> items = new List<object>();
        internal bool Add(object o) { if (o == null || items.Contains(o)) return false; items.Add(o); return true; }
        internal bool Remove(object o) => items.Remove(o);
        public bool Contains<T>(T o) => o != null && items.Contains(o);
        public IEnumerable<T> Select<T>() => items.OfType<T>().ToList();
        public T SelectSingle<T>() => Select<T>().OnlyOrDefault();
        /// <summary>The single selected T that has a selected ancestor of type scope.</summary>
        public T SelectSingle<T>(Type scope) => InScope<T>(scope).OnlyOrDefault();
        public int SelectCount<T>(Type scope) => InScope<T>(scope).Count();
        IEnumerable<T> InScope<T>(Type scope) => Select<T>().Where(o =>
        {
            for (object p = (o as DataObject)?.Parent; p != null; p = (p as DataObject)?.Parent)
                if (scope.IsInstanceOfType(p)) return items.Contains(p);
            return false;
        });
        public IEnumerator<object> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Holds observers, the visible and the selected objects, and tells the observers of changes.</summary>
    public class MvcContext
    {
        readonly List<object> observers = new List<object>();
        UndoManager undoManager;

        public MvcContext(MetaSession metaSession, bool a, bool b) { MetaSession = metaSession; }

        public MetaSession MetaSession { get; }
        public UndoManager UndoManager { get => undoManager; protected set { undoManager = value; value.Context = this; } }
        public IEnumerable<object> Observers => observers.ToList();
        public MvcObjectSet Selected { get; } = new MvcObjectSet();
        public MvcObjectSet Visible { get; } = new MvcObjectSet();
        /// <summary>The model trees of this context: visible objects whose parent is the context.</summary>
        public IEnumerable<DataObject> Roots => Visible.Select<DataObject>().Where(o => o.Parent == this);

        public void AddObserver(object observer) { if (!observers.Contains(observer)) observers.Add(observer); }
        public void RemoveObserver(object observer) => observers.Remove(observer);

        public void Select(object o, bool exclusive = true, object details = null)
        {
            var off = exclusive ? Selected.Where(s => s != o && s.GetType() == o?.GetType()).ToList() : new List<object>();
            foreach (var s in off) UnSelect(s, details);
            if (Selected.Add(o) || off.Count > 0) UpdateObservers(o, MvcObservableStatus.Updated, details);
        }

        public void UnSelect(object o, object details = null)
        {
            if (Selected.Remove(o)) UpdateObservers(o, MvcObservableStatus.Updated, details);
        }

        public void UnSelectAll(Type type)
        {
            foreach (var o in Selected.Where(type.IsInstanceOfType).ToList()) UnSelect(o);
        }

        public void UpdateSelection(object o, bool selected, bool exclusive)
        {
            if (selected) Select(o, exclusive); else UnSelect(o);
        }

        public void UpdateObservers(object o, MvcObservableStatus status, object details)
        {
            if (status == MvcObservableStatus.Inserted) ProvideObservers(o, status, details);
            else if (status == MvcObservableStatus.Removed) { if (Visible.Contains(o)) Hide(o, details); }
            else if (Visible.Contains(o)) Send(o, status, details);
        }

        /// <summary>Makes o and the tree under it visible, telling the observers of each object.</summary>
        public void ProvideObservers(object o, MvcObservableStatus status, object details)
        {
            Visible.Add(o);
            Send(o, MvcObservableStatus.Inserted, details);
            foreach (var c in Meta.Children(o).Where(c => c.IsActive && !Visible.Contains(c)).ToList()) ProvideObservers(c, status, details);
            Send(o, MvcObservableStatus.ContentInserted, details);
        }

        void Hide(object o, object details)
        {
            Send(o, MvcObservableStatus.ContentRemoved, details);
            foreach (var c in Meta.Children(o).Where(Visible.Contains).ToList()) Hide(c, details);
            Visible.Remove(o);
            Selected.Remove(o);
            Send(o, MvcObservableStatus.Removed, details);
        }

        static readonly Queue<Action> pending = new Queue<Action>();
        static bool sending;

        /// <summary>Tells the observers; a notification raised while one runs waits until that one has reached all observers.</summary>
        void Send(object o, MvcObservableStatus status, object details)
        {
            foreach (var observer in Observers)
                foreach (var type in observer.GetType().GetInterfaces())
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IMvcObserver<>) && type.GetGenericArguments()[0].IsInstanceOfType(o))
                        pending.Enqueue(() => type.GetMethod("Update").Invoke(observer, new[] { o, status, details }));
            if (sending) return;
            sending = true;
            try { while (pending.Count > 0) pending.Dequeue()(); }
            catch (TargetInvocationException e) { pending.Clear(); ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { sending = false; }
        }
    }

    /// <summary>Records each user action on a context as one step of snapshots, and sets them back or again.</summary>
    public class UndoManager
    {
        readonly Stack<Snapshot[]> undo = new Stack<Snapshot[]>(), redo = new Stack<Snapshot[]>();
        int depth;

        public UndoManager(MetaSession metaSession) { }

        internal MvcContext Context { get; set; }

        public bool HaveUndo() => undo.Count > 0;
        public bool HaveRedo() => redo.Count > 0;

        public void Record(Action action)
        {
            if (depth > 0) { action(); return; }
            var roots = Context.Roots.ToList();
            var before = new Snapshot(roots);
            depth++;
            try { action(); }
            finally { depth--; }
            var after = new Snapshot(roots);
            if (!before.SameAs(after)) { undo.Push(new[] { before, after }); redo.Clear(); }
        }

        public void ExecuteUndo() { var step = undo.Pop(); step[0].Restore(Context, Context.Roots); redo.Push(step); }
        public void ExecuteRedo() { var step = redo.Pop(); step[1].Restore(Context, Context.Roots); undo.Push(step); }
    }

    /// <summary>Runs UI work at once, or queued until the current user action is done.</summary>
    public class UIDispatcher
    {
        static readonly UIDispatcher instance = new UIDispatcher();
        readonly Queue<Action> queue = new Queue<Action>();

        public static UIDispatcher GetInstance() => instance;
        /// <summary>How many times the queue ran empty.</summary>
        public static int IdleCount { get; private set; }

        public void Invoke(Action action, bool async) { if (async) queue.Enqueue(action); else action(); }

        public void DoEvents()
        {
            while (queue.Count > 0) queue.Dequeue()();
            IdleCount++;
        }
    }

    public abstract class MvcCommand
    {
        protected MvcCommand(string key) { Key = key; }
        public string Key { get; }
        public virtual bool IsVisible => true;
        public virtual bool IsChecked => false;
        public bool IsEnabled => CanExecute();
        public abstract bool CanExecute();
        public abstract void Execute();
        internal MvcCommandSets Container { get; set; }
    }

    /// <summary>A group of commands.</summary>
    public class MvcCommandSet : IEnumerable<MvcCommand>
    {
        readonly List<MvcCommand> commands = new List<MvcCommand>();
        internal MvcCommandSets Container;
        public void Add(MvcCommand command) { command.Container = Container; commands.Add(command); }
        public MvcCommand this[string key] => commands.FirstOrDefault(c => c.Key == key);
        public IEnumerator<MvcCommand> GetEnumerator() => commands.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The command groups of an application, by name.</summary>
    public class MvcCommandSets : IEnumerable<KeyValuePair<string, MvcCommandSet>>
    {
        readonly List<KeyValuePair<string, MvcCommandSet>> groups = new List<KeyValuePair<string, MvcCommandSet>>();

        public MvcCommandSet this[string group]
        {
            get
            {
                var set = groups.FirstOrDefault(g => g.Key == group).Value;
                if (set == null) groups.Add(new KeyValuePair<string, MvcCommandSet>(group, set = new MvcCommandSet { Container = this }));
                return set;
            }
        }

        public bool TryFindCommand(string group, string key, out MvcCommand command) => (command = this[group][key]) != null;

        public MvcCommand Find(string key) => groups.Select(g => g.Value[key]).FirstOrDefault(c => c != null);

        public IEnumerator<KeyValuePair<string, MvcCommandSet>> GetEnumerator() => groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace AlveFen.FFrx.Threading
{
    using AlveFen.FFrx.Mvc;

    /// <summary>Runs model work at once, as one undo step of the current context.</summary>
    public class WorkDispatcher
    {
        static readonly WorkDispatcher instance = new WorkDispatcher();
        public static WorkDispatcher GetInstance() => instance;

        public void Invoke(Action action)
        {
            var undo = AppController.GetInstance().MvcContext.Selected.SelectSingle<MvcContext>()?.UndoManager;
            if (undo != null) undo.Record(action); else action();
        }
    }
}

namespace AlveFen.Common.Mvc
{
    using AlveFen.FFrx.Mvc;

    /// <summary>A command on a target object, or on the current context.</summary>
    public abstract class RichCommand : MvcCommand
    {
        public const string CmdUndo = "CmdUndo", CmdRedo = "CmdRedo", CmdApply = "CmdApply", CmdHelp = "CmdHelp", CmdExit = "CmdExit", CmdDelete = "CmdDelete";
        public const string CmdDocumentNew = "CmdDocumentNew", CmdDocumentOpen = "CmdDocumentOpen", CmdDocumentClose = "CmdDocumentClose",
            CmdDocumentCloseAll = "CmdDocumentCloseAll", CmdDocumentSave = "CmdDocumentSave", CmdDocumentSaveAs = "CmdDocumentSaveAs",
            CmdDocumentSaveAll = "CmdDocumentSaveAll", CmdDocumentPrint = "CmdDocumentPrint";

        protected RichCommand(string key, object targetObject) : base(key) { TargetObject = targetObject; }

        public object TargetObject { get; set; }
        public MvcCommandSets CommandSet => Container;

        public MvcContext MvcContext => TargetObject switch
        {
            MvcContext c => c,
            DataObject d => d.MvcContext,
            MvcViewModel v => v.MvcContext,
            _ => AppController.GetInstance().MvcContext.Selected.SelectSingle<MvcContext>()
        };

        public virtual UndoManager UndoManager => MvcContext?.UndoManager;
        protected virtual bool LicenceRequired => false;
        protected virtual bool NeedsRefresh() => true;
        protected IUIMediator UIMediator => AppController.GetInstance().UIMediator;

        protected abstract bool DoCanExecute();
        protected abstract void DoExecute();

        public override bool CanExecute() => DoCanExecute();

        public override void Execute()
        {
            if (!CanExecute()) return;
            var activation = AppController.GetInstance().Activation;
            if (LicenceRequired && activation.IsEvaluation) { activation.ShowMessageNoEvaluationFeature(); return; }
            if (UndoManager != null) UndoManager.Record(DoExecute); else DoExecute();
        }
    }
}
