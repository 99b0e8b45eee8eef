// Stand-in for the AlveFen framework's view models (MvcViewModel, RichViewModel, navigation), written from the
// product's calls; not the maker's code. A view model's fields are read on demand: a registered injection, else
// the observable's property, else a value stored in the view model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;

namespace AlveFen.FFrx.Mvc
{
    public delegate object MvcValueInjection(dynamic p, dynamic v);
    public delegate int MvcComparison(dynamic x, dynamic y);

    /// <summary>A set of child view models.</summary>
    public class MvcViewModelSet : IEnumerable<MvcViewModel>
    {
        internal readonly List<MvcViewModel> Items = new List<MvcViewModel>();
        internal MvcViewModelSet Source;
        public int Count => Items.Count;
        public MvcViewModel this[int index] => Items[index];
        public void Add(MvcViewModel item) { if (!Items.Contains(item)) Items.Add(item); }
        public void Clear() => Items.Clear();
        public void BeginSuppressNotifications() { }
        public void EndSuppressNotifications() { }
        public IEnumerator<MvcViewModel> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MvcViewModel : DynamicObject, INotifyPropertyChanged
    {
        internal readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
        internal readonly Dictionary<string, MvcValueInjection> Injections = new Dictionary<string, MvcValueInjection>();
        internal readonly Dictionary<string, MvcViewModelSet> Sets = new Dictionary<string, MvcViewModelSet>();
        internal readonly Dictionary<string, string> SingleSelects = new Dictionary<string, string>();
        internal readonly Dictionary<string, string> References = new Dictionary<string, string>();

        public object Observable { get; private set; }
        public MvcViewModel Parent { get; private set; }
        /// <summary>The name of the parent's set that holds this view model.</summary>
        public string SetName { get; private set; }
        public MvcContext MvcContext => Observable as MvcContext ?? (Observable as DataObject)?.MvcContext ?? Parent?.MvcContext;
        public dynamic AsDynamic => this;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnCreate() { }
        protected virtual void OnDestroy() { }

        public static MvcViewModel Create(Type type, object observable, MvcViewModel parent, string setName)
        {
            var vm = (MvcViewModel)Activator.CreateInstance(type, true);
            vm.Observable = observable;
            vm.Parent = parent;
            vm.SetName = setName;
            vm.MvcContext?.AddObserver(vm);
            vm.OnCreate();
            return vm;
        }

        internal void Destroy()
        {
            foreach (var item in Sets.Values.Where(s => s.Source == null).SelectMany(s => s).Where(i => i.Parent == this)) item.Destroy();
            MvcContext?.RemoveObserver(this);
            OnDestroy();
        }

        public MvcViewModelSet GetChildren(string name)
        {
            if (!Sets.TryGetValue(name, out var set)) Sets[name] = set = new MvcViewModelSet();
            if (set.Source != null)
            {
                var old = set.Items.ToList();
                set.Items.Clear();
                foreach (var s in set.Source)
                    set.Items.Add(old.FirstOrDefault(o => o.Observable == s.Observable) ?? Create(typeof(AlveFen.Common.Mvc.RichViewModel), s.Observable, this, name));
            }
            return set;
        }

        PropertyInfo ModelProperty(string name) => Observable?.GetType().GetProperty(name);

        MvcValueInjection Injection(string name) =>
            Injections.TryGetValue(name, out var i) ? i : Parent != null && Parent.Injections.TryGetValue(SetName + "." + name, out i) ? i : null;

        string Reference(string name) =>
            References.TryGetValue(name, out var r) ? r : Parent != null && Parent.References.TryGetValue(SetName + "." + name, out r) ? r : null;

        /// <summary>All field names of this view model, in a stable order.</summary>
        public IEnumerable<string> FieldNames =>
            (Observable is DataObject ? Meta.Shown(Observable.GetType()).Select(p => p.Name) : Enumerable.Empty<string>())
            .Concat(Injections.Keys.Where(k => !k.Contains('.')))
            .Concat(Parent?.Injections.Keys.Where(k => k.StartsWith(SetName + ".")).Select(k => k.Substring(SetName.Length + 1)) ?? Enumerable.Empty<string>())
            .Concat(SingleSelects.Keys).Concat(References.Keys.Where(k => !k.Contains('.'))).Concat(Fields.Keys).Distinct();

        public object GetField(string name)
        {
            if (Sets.ContainsKey(name)) return GetChildren(name);
            if (SingleSelects.TryGetValue(name, out var selection)) return GetChildren(selection).OnlyOrDefault();
            var property = ModelProperty(name);
            object value = property != null ? property.GetValue(Observable) : Fields.GetValueOrDefault(name);
            if (Reference(name) is string set) return GetChildren(set).FirstOrDefault(i => Equals(i.Observable, value));
            var injection = Injection(name);
            if (injection == null) return value;
            value = injection(this, value);
            if (property == null) Fields[name] = value;
            return value;
        }

        /// <summary>Sets a field: the model property it names (a path through fields and properties), else a stored value.</summary>
        public void SetField(string name, object value)
        {
            int dot = name.LastIndexOf('.');
            object target = dot < 0 ? Observable : name.Substring(0, dot).Split('.').Skip(1).Aggregate(GetField(name.Split('.')[0]), (o, n) => o.GetType().GetProperty(n).GetValue(o));
            var property = target?.GetType().GetProperty(name.Substring(dot + 1));
            if (Reference(name) is string set && value is string index) value = GetChildren(set)[int.Parse(index) - 1].Observable;
            if (property?.GetSetMethod(true) == null) { Fields[name] = value; RaisePropertyChanged(name); return; }
            var owner = target as DataObject ?? MvcContext.MetaSession.Owners[target];
            void Write()
            {
                owner.BeginChange();
                try { property.SetValue(target, Meta.Convert(value, property.PropertyType)); }
                finally { owner.EndChange(); }
            }
            if (owner.MvcContext?.UndoManager != null) owner.MvcContext.UndoManager.Record(Write); else Write();
            RaisePropertyChanged(name);
        }

        protected void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = GetField(binder.Name);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Fields[binder.Name] = value;
            RaisePropertyChanged(binder.Name);
            return true;
        }
    }

    /// <summary>Switches a page between its child pages, with a history to go back.</summary>
    public class MvcViewModelNavigation
    {
        readonly MvcViewModel owner;
        readonly List<MvcViewModel> pages = new List<MvcViewModel>();
        readonly Stack<MvcViewModel> history = new Stack<MvcViewModel>();

        public MvcViewModelNavigation(MvcViewModel owner) { this.owner = owner; }

        public MvcViewModel Current { get; private set; }

        public bool CanNavigateBack() => history.Count > 0;

        public void NavigateBack(int steps)
        {
            for (int i = 0; i < steps && history.Count > 0; i++) Current = history.Pop();
        }

        /// <summary>Shows the owner's child page of the type, creating it on the owner's observable if there is none.</summary>
        public void NavigateChild(Type type, bool replace)
        {
            var page = owner.Sets.Values.SelectMany(s => s).Concat(pages).FirstOrDefault(type.IsInstanceOfType);
            if (page == null) pages.Add(page = MvcViewModel.Create(type, owner.Observable, owner, null));
            if (Current != null && !replace) history.Push(Current);
            Current = page;
        }
    }
}

namespace AlveFen.Common.Mvc
{
    /// <summary>A view model that keeps its fields and sets up to date with the model.</summary>
    public class RichViewModel : MvcViewModel
    {
        protected void RegisterValueInjection(string field, MvcValueInjection getter, object setter = null) => Injections[field] = getter;

        protected void RegisterSingleSelectInjection(string field, string selectionSet) => SingleSelects[field] = selectionSet;

        /// <summary>A set that follows the items of source, as items of this view model.</summary>
        protected void RegisterSynchronizedSet(MvcViewModelSet source, string set) => Sets[set] = new MvcViewModelSet { Source = source };

        /// <summary>A field whose value is an item of a set, and is set by choosing one.</summary>
        protected void RegisterReferenceInjection(string field, string set, bool ofItem) => References[field] = set;

        protected void UpdateField(string field, bool refresh) => RaisePropertyChanged(field);

        protected void UpdateFields(bool refresh)
        {
            foreach (var field in FieldNames.ToList()) RaisePropertyChanged(field);
        }

        protected void UpdateSet(string set, IEnumerable<object> observables)
        {
            var items = GetChildren(set);
            items.Clear();
            foreach (var o in observables) items.Add(Create(typeof(AlveFen.Common.Mvc.RichViewModel), o, this, set));
        }

        protected void UpdateSet(string set, bool reload) => GetChildren(set);

        protected void UpdateAllSets(bool reload)
        {
            foreach (var set in Sets.Keys.ToList()) GetChildren(set);
        }

        protected void Update(string set, object observable, MvcObservableStatus status, object details, MvcComparison comparison) =>
            Update(typeof(AlveFen.Common.Mvc.RichViewModel), set, observable, status, comparison);

        protected void UpdateWithSelection<TViewModel>(string set, string selection, object observable, MvcObservableStatus status, object details, MvcComparison comparison)
        {
            var item = Update(typeof(TViewModel), set, observable, status, comparison);
            var selected = GetChildren(selection);
            selected.Items.Remove(item);
            if (item != null && status != MvcObservableStatus.Removed && MvcContext.Selected.Contains(observable)) selected.Add(item);
        }

        MvcViewModel Update(Type type, string set, object observable, MvcObservableStatus status, MvcComparison comparison)
        {
            var items = GetChildren(set);
            var item = items.FirstOrDefault(i => i.Observable == observable);
            if (status == MvcObservableStatus.Removed)
            {
                items.Items.Remove(item);
                item?.Destroy();
                return item;
            }
            if (item == null && status == MvcObservableStatus.Inserted) items.Add(item = Create(type, observable, this, set));
            items.Items.Sort((x, y) => comparison(x, y));
            return item;
        }

        protected T GetSomeParent<T>() where T : MvcViewModel
        {
            for (var p = Parent; p != null; p = p.Parent)
                if (p is T t) return t;
            return null;
        }
    }
}
