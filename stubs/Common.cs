// Stand-in for the AlveFen framework (AlveFen.FFrx.Common, its attributes, diagnostics and extensions),
// written from the product's calls; not the maker's code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AlveFen.FFrx.Common
{
    public enum MetaUsage { None, PublicReadOnly, AppFunction, Scheme, PersistableContent, External, All }

    public enum XtDataType { String }

    public static class EnumerableExtensions
    {
        /// <summary>1-based position of item, 0 if absent.</summary>
        public static int PositionOf<T>(this IEnumerable<T> source, T item) => source.IndexOf(item) + 1;

        /// <summary>The only item, or default when there is none or more than one.</summary>
        internal static T OnlyOrDefault<T>(this IEnumerable<T> source)
        {
            var items = source.Take(2).ToList();
            return items.Count == 1 ? items[0] : default;
        }
    }
}

namespace AlveFen.FFrx.Common.Attributes
{
    using AlveFen.FFrx.Common;

    public abstract class MetaAttribute : Attribute { public MetaUsage Usage { get; set; } }
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : MetaAttribute
    {
        public ColumnAttribute() { }
        public ColumnAttribute(string name, XtDataType type, int length, int scale, bool a, bool b, bool c, MetaUsage usage) { Usage = usage; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class DiscriminatorColumnAttribute : ColumnAttribute
    {
        public DiscriminatorColumnAttribute(string name, XtDataType type, int length, int scale, bool a, bool b, bool c, MetaUsage usage) { Name = name; Usage = usage; }
        public string Name { get; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class DiscriminatorValueAttribute : MetaAttribute
    {
        public DiscriminatorValueAttribute(string value, MetaUsage usage) { Value = value; Usage = usage; }
        public string Value { get; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlAttributeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityAttribute : MetaAttribute
    {
        public EntityAttribute() { }
        public EntityAttribute(string name, MetaUsage usage) { Usage = usage; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class ComponentAttribute : MetaAttribute
    {
        public ComponentAttribute() { }
        public ComponentAttribute(string a, string b, string c, MetaUsage usage) { Usage = usage; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : MetaAttribute
    {
        public ManyToOneAttribute() { }
        public ManyToOneAttribute(string name, bool a, MetaUsage usage) { Usage = usage; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : MetaAttribute
    {
        public OneToManyAttribute() { }
        public OneToManyAttribute(string a, string b, bool c, MetaUsage usage) { Usage = usage; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : MetaAttribute { }
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceTargetAttribute : Attribute { public ReferenceTargetAttribute(Type type) { } }
    [AttributeUsage(AttributeTargets.Property)]
    public class InitValueAttribute : Attribute
    {
        public InitValueAttribute(object value) { Value = value; }
        public object Value { get; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class InitValueExpressionAttribute : Attribute
    {
        public InitValueExpressionAttribute(string lambda) { Lambda = lambda; }
        public string Lambda { get; }
    }
}

namespace AlveFen.FFrx.Diagnostics
{
    /// <summary>Traces how long a block took.</summary>
    public class BenchmarkExecution : IDisposable
    {
        readonly Stopwatch watch = Stopwatch.StartNew();
        readonly string text;
        public BenchmarkExecution(object source, string text) { this.text = source.GetType().Name + text; }
        public void Dispose() => Trace.WriteLine(text + ": " + watch.ElapsedMilliseconds + " ms");
    }

    /// <summary>A progress display; the console shell has none, so this only marks the block.</summary>
    public class ProgressExecution : IDisposable
    {
        public ProgressExecution(string key, string[] args, double start, bool a, bool b, bool c) { }
        public void Dispose() { }
    }
}

namespace AlveFen
{
    public static class AlveFenExtensions
    {
        /// <summary>0-based index of value, -1 if absent.</summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int i = 0;
            foreach (var item in source) { if (Equals(item, value)) return i; i++; }
            return -1;
        }

        public static IEnumerable<T> AsSingle<T>(this T item) { yield return item; }
    }
}
