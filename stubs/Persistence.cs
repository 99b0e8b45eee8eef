// Stand-in for the AlveFen framework's XML persistence (XDocumentEx, XmlSession), written from the product's calls;
// not the maker's code. A file is an FFE header (extension and version) and the object tree, one element per object
// with an Id, references by id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.Common.Persistence.Xml
{
    public static class XDocumentEx
    {
        public class FFEFormat
        {
            public FFEFormat(string extension, Version fileVersion) { Extension = extension; FileVersion = fileVersion; }
            public string Extension { get; }
            public Version FileVersion { get; }
            public bool Compare(FFEFormat other) => other != null && other.Extension == Extension && other.FileVersion == FileVersion;
        }

        public static void WriteXmlDeclaration(XDocument document) => document.Declaration = new XDeclaration("1.0", "utf-8", null);

        public static void WriteFFEFormat(XDocument document, FFEFormat format) =>
            document.Add(new XProcessingInstruction("FFE", $"extension=\"{format.Extension}\" version=\"{format.FileVersion}\""));

        public static bool TryReadFFEFormat(XDocument document, out FFEFormat format)
        {
            var m = Regex.Match(document.Nodes().OfType<XProcessingInstruction>().FirstOrDefault(p => p.Target == "FFE")?.Data ?? "", "extension=\"(.*?)\" version=\"(.*?)\"");
            format = m.Success && Version.TryParse(m.Groups[2].Value, out var v) ? new FFEFormat(m.Groups[1].Value, v) : null;
            return format != null;
        }

        /// <summary>True if the document has the expected extension and a version not newer; else says why not.</summary>
        public static bool Evaluate(XDocument document, string filePath, FFEFormat expected)
        {
            string error = !TryReadFFEFormat(document, out var f) ? "it has no FFE format header"
                : f.Extension != expected.Extension ? $"it is a .{f.Extension} file, not .{expected.Extension}"
                : f.FileVersion > expected.FileVersion ? $"its version {f.FileVersion} is newer than {expected.FileVersion}" : null;
            if (error != null) AppController.GetInstance().UIMediator.ShowMessage($"{filePath} cannot be opened: {error}.");
            return error == null;
        }
    }
}

namespace AlveFen.FFrx.Persistence.Xml
{
    public class XmlSession
    {
        readonly MetaSession session;
        public XmlSession(MetaSession session) { this.session = session; }

        public void Serialize(XDocument document, DataObject root)
        {
            var ids = new Snapshot(new[] { root }).Objects.Select((o, i) => (o, i)).ToDictionary(x => (object)x.o, x => (x.i + 1).ToString());
            document.Add(Write(root, ids));
            session.SetBaseline(root);
        }

        static XElement Write(DataObject o, Dictionary<object, string> ids)
        {
            var type = o.GetType();
            var e = new XElement(type.Name, new XAttribute("Id", ids[o]));
            if (type.GetCustomAttribute<DiscriminatorValueAttribute>() is DiscriminatorValueAttribute d)
                e.Add(new XAttribute(type.GetCustomAttribute<DiscriminatorColumnAttribute>().Name, d.Value));
            e.Add(Values(o, ids));
            e.Add(Meta.Components(type).Select(p => new XElement(p.Name, Values(p.GetValue(o), ids))));
            e.Add(Meta.Lists(type).Select(p => new XElement(p.Name, ((IEnumerable)p.GetValue(o)).Cast<DataObject>().Select(c => Write(c, ids)))));
            return e;
        }

        static IEnumerable<XAttribute> Values(object o, Dictionary<object, string> ids) =>
            from p in Meta.Values(o.GetType())
            let v = p.GetValue(o)
            where v != null && (!Meta.IsReference(p) || ids.ContainsKey(v))
            select new XAttribute(p.Name, Meta.IsReference(p) ? ids[v] : Meta.Format(v));

        public T Deserialize<T>(XDocument document, object parent)
        {
            var byId = new Dictionary<string, DataObject>();
            var references = new List<Action>();
            var root = Read(document.Root, typeof(T), parent, byId, references);
            references.ForEach(r => r());
            foreach (var o in new Snapshot(new[] { root }).Objects) o.Insert();
            session.SetBaseline(root);
            return (T)(object)root;
        }

        DataObject Read(XElement e, Type type, object parent, Dictionary<string, DataObject> byId, List<Action> references)
        {
            if (type.GetCustomAttribute<DiscriminatorColumnAttribute>() is DiscriminatorColumnAttribute column)
                type = type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && t.GetCustomAttribute<DiscriminatorValueAttribute>()?.Value == (string)e.Attribute(column.Name));
            var o = session.Create(type, parent);
            byId[(string)e.Attribute("Id") ?? (string)e.Attribute(XNamespace.Xml + "id")] = o;
            ReadValues(e, o, byId, references);
            foreach (var p in Meta.Components(type))
                if (e.Element(p.Name) is XElement c) ReadValues(c, p.GetValue(o), byId, references);
            foreach (var p in Meta.Lists(type))
            {
                var list = (IList)p.GetValue(o);
                foreach (var c in e.Element(p.Name)?.Elements() ?? Enumerable.Empty<XElement>()) list.Add(Read(c, Meta.Element(p), o, byId, references));
            }
            return o;
        }

        static void ReadValues(XElement e, object o, Dictionary<string, DataObject> byId, List<Action> references)
        {
            foreach (var p in Meta.Values(o.GetType()))
            {
                var a = e.Attribute(p.Name);
                if (a == null) continue;
                if (Meta.IsReference(p)) references.Add(() => p.SetValue(o, byId[a.Value]));
                else p.SetValue(o, Meta.Convert(a.Value, p.PropertyType));
            }
        }
    }
}
