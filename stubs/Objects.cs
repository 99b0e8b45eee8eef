// Stand-in for the AlveFen framework's object model (MetaSession, DataObject), written from the product's calls;
// not the maker's code.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Mvc;

namespace AlveFen.FFrx.Common
{
    /// <summary>Reads the metadata attributes of model classes.</summary>
    public static class Meta
    {
        static bool Has<T>(PropertyInfo p) where T : Attribute => p.IsDefined(typeof(T), true);
        static IEnumerable<PropertyInfo> All(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        /// <summary>Every attributed property with a setter.</summary>
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> persisted = new ConcurrentDictionary<Type, PropertyInfo[]>();
        public static IEnumerable<PropertyInfo> Persisted(Type t) =>
            persisted.GetOrAdd(t, type => All(type).Where(p => p.GetSetMethod(true) != null && p.IsDefined(typeof(MetaAttribute), true)).ToArray());
        public static IEnumerable<PropertyInfo> Lists(Type t) => Persisted(t).Where(Has<OneToManyAttribute>);
        public static bool IsReference(PropertyInfo p) => Has<ManyToOneAttribute>(p);
        public static bool IsComponent(PropertyInfo p) => Has<ComponentAttribute>(p) && p.PropertyType.IsClass;
        public static IEnumerable<PropertyInfo> Values(Type t) => Persisted(t).Where(p => !Has<OneToManyAttribute>(p) && !IsComponent(p));
        public static IEnumerable<PropertyInfo> Components(Type t) => Persisted(t).Where(IsComponent);
        public static Type Element(PropertyInfo list) => list.PropertyType.GetGenericArguments()[0];
        /// <summary>The items of all lists of o, in declaration order.</summary>
        public static IEnumerable<DataObject> Children(object o) =>
            o is DataObject ? Lists(o.GetType()).SelectMany(p => ((IEnumerable)p.GetValue(o)).Cast<DataObject>()) : Enumerable.Empty<DataObject>();
        /// <summary>The data properties shown for an object: attributed, not a list.</summary>
        public static IEnumerable<PropertyInfo> Shown(Type t) => All(t).Where(p => p.IsDefined(typeof(MetaAttribute), true) && !Has<OneToManyAttribute>(p) && !(IsReference(p) && !p.CanWrite));

        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (type.IsEnum) return Enum.Parse(type, s, true);
                if (type == typeof(AlveFen.Common.Geometry.DoublePoint)) return AlveFen.Common.Geometry.DoublePoint.Parse(s);
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static string Format(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
    }

    /// <summary>Creates model objects from their metadata and keeps the state saved or loaded last.</summary>
    public class MetaSession
    {
        internal readonly Dictionary<object, DataObject> Owners = new Dictionary<object, DataObject>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<DataObject, Snapshot> baselines = new Dictionary<DataObject, Snapshot>();

        public T CreateInstance<T>(object parent)
        {
            var o = Create(typeof(T), parent);
            ApplyExpressions(o);
            return (T)(object)o;
        }

        public T InsertReferenceInstance<T>(object parent, Action<T> init = null, int position = -1)
        {
            var o = Create(typeof(T), parent);
            IList list = ListFor(parent, typeof(T));
            if (position < 0 || position > list.Count) list.Add(o); else list.Insert(position, o);
            ApplyExpressions(o);
            init?.Invoke((T)(object)o);
            o.Insert();
            return (T)(object)o;
        }

        public bool HaveChanges(object root, MetaUsage usage) =>
            !(root is DataObject d) || !baselines.TryGetValue(d, out var b) || !b.SameAs(new Snapshot(new[] { d }));

        internal void SetBaseline(DataObject root) => baselines[root] = new Snapshot(new[] { root });

        internal DataObject Create(Type type, object parent)
        {
            var o = (DataObject)Activator.CreateInstance(type, true);
            o.Parent = parent;
            o.MetaSession = this;
            foreach (var p in Meta.Lists(type))
                p.SetValue(o, Activator.CreateInstance(typeof(List<>).MakeGenericType(Meta.Element(p))));
            foreach (var p in Meta.Components(type))
            {
                var c = Activator.CreateInstance(p.PropertyType, true);
                ApplyValues(c);
                Owners[c] = o;
                p.SetValue(o, c);
            }
            ApplyValues(o);
            return o;
        }

        internal static IList ListFor(object parent, Type type) =>
            (IList)Meta.Lists(parent.GetType()).First(p => Meta.Element(p).IsAssignableFrom(type)).GetValue(parent);

        static void ApplyValues(object o)
        {
            foreach (var p in o.GetType().GetProperties())
                if (p.GetCustomAttribute<InitValueAttribute>() is InitValueAttribute a) p.SetValue(o, Meta.Convert(a.Value, p.PropertyType));
        }

        static void ApplyExpressions(object o)
        {
            foreach (var p in o.GetType().GetProperties())
                if (p.GetCustomAttribute<InitValueExpressionAttribute>() is InitValueExpressionAttribute a)
                {
                    var lambda = DynamicExpressionParser.ParseLambda(new ParsingConfig { AllowEqualsAndToStringMethodsOnObject = true }, o.GetType(), typeof(string), a.Lambda);
                    p.SetValue(o, lambda.Compile().DynamicInvoke(o));
                }
        }
    }

    /// <summary>The persisted state of object trees: values, list contents and activity of each object.</summary>
    public class Snapshot
    {
        readonly Dictionary<object, object[]> states = new Dictionary<object, object[]>(ReferenceEqualityComparer.Instance);
        public readonly List<DataObject> Objects = new List<DataObject>();

        public Snapshot(IEnumerable<DataObject> roots) { foreach (var r in roots) Visit(r); }

        void Visit(object o)
        {
            var props = Meta.Persisted(o.GetType()).ToList();
            var lists = Meta.Lists(o.GetType()).ToList();
            var state = new object[props.Count + 1];
            for (int i = 0; i < props.Count; i++)
            {
                object v = props[i].GetValue(o);
                state[i] = lists.Contains(props[i]) ? ((IEnumerable)v).Cast<object>().ToArray() : v;
            }
            if (o is DataObject d) { state[props.Count] = d.IsActive; Objects.Add(d); }
            states[o] = state;
            foreach (var c in Meta.Components(o.GetType())) Visit(c.GetValue(o));
            foreach (var c in Meta.Children(o)) Visit(c);
        }

        static bool Same(object[] a, object[] b) => a.Length == b.Length && a.Zip(b, (x, y) => x is object[] l ? y is object[] m && l.SequenceEqual(m) : Equals(x, y)).All(e => e);

        public bool SameAs(Snapshot other) => states.Count == other.states.Count && states.All(s => other.states.TryGetValue(s.Key, out var o) && Same(s.Value, o));

        /// <summary>Sets the trees under the context back to this state and tells the observers what changed.</summary>
        public void Restore(MvcContext context, IEnumerable<DataObject> roots)
        {
            var current = new Snapshot(roots);
            foreach (var s in states)
            {
                var props = Meta.Persisted(s.Key.GetType()).ToList();
                for (int i = 0; i < props.Count; i++)
                {
                    if (s.Value[i] is object[] items)
                    {
                        var list = (IList)props[i].GetValue(s.Key);
                        list.Clear();
                        foreach (var item in items) list.Add(item);
                    }
                    else props[i].SetValue(s.Key, s.Value[i]);
                }
                if (s.Key is DataObject d) d.IsActive = (bool)s.Value[props.Count];
            }
            foreach (var gone in current.Objects.Where(o => !states.ContainsKey(o))) gone.IsActive = false;
            foreach (var gone in current.Objects.Where(o => !states.ContainsKey(o) && context.Visible.Contains(o)))
                context.UpdateObservers(gone, MvcObservableStatus.Removed, null);
            foreach (var o in Objects.Where(o => !context.Visible.Contains(o) && context.Visible.Contains(o.Parent)))
                context.ProvideObservers(o, MvcObservableStatus.Inserted, null);
            foreach (var o in states.Keys.Where(o => current.states.TryGetValue(o, out var c) && !Same(c, states[o]))
                .Select(o => o as DataObject ?? Objects[0].MetaSession.Owners[o]).Distinct().ToList())
                o.Change();
            foreach (var o in Objects.Where(context.Visible.Contains)) o.RefreshObserver();
        }
    }
}

namespace AlveFen.Common.Objects
{
    using AlveFen.FFrx.Common;

    /// <summary>Base of the model objects: parent, activity, change brackets and computing.</summary>
    public abstract class DataObject
    {
        int changes;

        public object Parent { get; internal set; }
        public MetaSession MetaSession { get; internal set; }
        public bool IsActive { get; internal set; }
        public MetaUsage ChangeUsage { get; private set; }

        public MvcContext MvcContext
        {
            get
            {
                object p = Parent;
                while (p is DataObject d) p = d.Parent;
                return p as MvcContext;
            }
        }

        protected virtual void DoActiveChanged(bool isNew) { }
        protected virtual void DoCompute() { }
        protected virtual void AfterBeginChange() { }
        protected virtual void BeforeEndChange() { }

        public virtual void RefreshObserver(object details = null) => MvcContext?.UpdateObservers(this, MvcObservableStatus.Updated, details);

        public void BeginChange(MetaUsage usage = MetaUsage.AppFunction)
        {
            if (changes++ > 0) return;
            ChangeUsage = usage;
            AfterBeginChange();
        }

        public void EndChange()
        {
            if (changes == 1) BeforeEndChange();
            if (--changes > 0) return;
            RefreshObserver();
            Compute();
        }

        public void Change() { BeginChange(); EndChange(); }

        public void Compute() => DoCompute();

        public void Insert()
        {
            IsActive = true;
            var context = MvcContext;
            if (context != null && context.Visible.Contains(Parent)) context.ProvideObservers(this, MvcObservableStatus.Inserted, null);
            DoActiveChanged(true);
        }

        public void Delete()
        {
            IsActive = false;
            var context = MvcContext;
            if (context != null && context.Visible.Contains(this)) context.UpdateObservers(this, MvcObservableStatus.Removed, null);
            if (Parent is DataObject) MetaSession.ListFor(Parent, GetType()).Remove(this);
            DoActiveChanged(false);
        }

        /// <summary>The items of the parent's list that holds this object.</summary>
        public IEnumerable<DataObject> GetSiblingItems(bool includeSelf) =>
            Parent is DataObject ? MetaSession.ListFor(Parent, GetType()).Cast<DataObject>().Where(o => includeSelf || o != this).ToList() : new List<DataObject>();

        public void RefreshSiblingItems(bool includeSelf, bool a, bool b)
        {
            foreach (var o in GetSiblingItems(includeSelf)) o.RefreshObserver();
        }

        public bool TryFindSomeParent<T>(out T parent)
        {
            for (object p = Parent; p != null; p = (p as DataObject)?.Parent)
                if (p is T t) { parent = t; return true; }
            parent = default;
            return false;
        }
    }
}
