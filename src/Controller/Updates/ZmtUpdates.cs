/*
 * Upgrades an XML project document step by step, from the version in its format header toward a
 * requested version. On the first call, every concrete subclass of ZmtFileUpdate in the assembly
 * is created by reflection and registered under its SourceVersion. The chain runs the step whose
 * source matches the current version, moves on to that step's DestVersion, and repeats until the
 * target is reached or no step starts at the current version. Each step receives the document that
 * the previous step returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Zonemeter.Controller.Updates
{
    /// <summary>
    /// Each subclass needs a parameterless constructor that sets both versions, because the
    /// registry reads SourceVersion right after Activator.CreateInstance. Two subclasses with the
    /// same SourceVersion make Dictionary.Add throw while the registry is built.
    /// </summary>
    abstract class ZmtFileUpdate
    {
        //All updates of this assembly, found by reflection and keyed by their source version
        static Dictionary<Version, ZmtFileUpdate> updates;
        protected abstract XDocument Execute(XDocument document);
        protected Version SourceVersion { get; set; }
        protected Version DestVersion { get; set; }

        /// <summary>
        ///  Try to execute all needed update in appropriate order. If nothing to do returns false and the document argument remains unchanged.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="destVersion"></param>
        public static bool ExecuteAll(ref XDocument document, Version destVersion)
        {
            // The registry is static and built lazily on the first call, then shared by all later
            // calls.
            if (updates == null)
            {
                updates = new Dictionary<Version, ZmtFileUpdate>();
                Type[] classes = typeof(ZmtFileUpdate).Assembly.GetTypes().Where((t) => !t.IsAbstract && typeof(ZmtFileUpdate).IsAssignableFrom(t)).ToArray();

                foreach (Type cls in classes)
                {
                    ZmtFileUpdate update = Activator.CreateInstance(cls) as ZmtFileUpdate;
                    updates.Add(update.SourceVersion, update);
                }
            }

            XDocumentEx.FFEFormat thisFormat;
            // If the format header cannot be read, the method returns false and leaves the
            // document untouched.
            if (!XDocumentEx.TryReadFFEFormat(document, out thisFormat)) return false;

            ZmtFileUpdate fileupdate;
            bool hasUpdate = false;

            Version currentVersion = thisFormat.FileVersion;
            // Example: a 1.0 file with destVersion 1.2 runs 1.0→1.1, then 1.1→1.2, and stops
            // because 1.2 is not below 1.2. Lookup uses Version equality, so the header version
            // must match a SourceVersion exactly, with the same number of components. If no step
            // starts at the current version, the document stays at an intermediate version.
            while ((currentVersion < destVersion) && (updates.TryGetValue(currentVersion, out fileupdate)))
            {
                document = fileupdate.Execute(document);
                currentVersion = fileupdate.DestVersion;
                hasUpdate = true;
            }

            // True once at least one step ran; the caller's document may then be the instance
            // returned by the last step.
            return hasUpdate;
         }
    }
    /// <summary>
    /// Update 1.0 ==> 1.1 leaves the document content unchanged
    /// </summary>
    internal class ZmtFileUpdate__1_0__1_1 : ZmtFileUpdate
    {
        public ZmtFileUpdate__1_0__1_1()
        {
            this.SourceVersion = new Version(1, 0);
            this.DestVersion = new Version(1, 1);
        }
        protected override XDocument Execute(XDocument document)
        {
            return document;
        }
    }
    internal class ZmtFileUpdate__1_1__1_2 : ZmtFileUpdate
    {
        public ZmtFileUpdate__1_1__1_2()
        {
            this.SourceVersion = new Version(1, 1);
            this.DestVersion = new Version(1, 2);
        }
        protected override XDocument Execute(XDocument document)
        {
            // Names in the predefined XML namespace, written as xml:id and xml:idref.
            XName xmlidAttribute = XName.Get("{http://www.w3.org/XML/1998/namespace}id"); ;
            XName xmlidrefAttribute= XName.Get("{http://www.w3.org/XML/1998/namespace}idref"); ;

            // Example: <Plot Id="p1"> gains xml:id="p1" and xml:idref="p1". An element that
            // already carries either attribute makes XElement.Add throw.
            foreach (XElement element in document.XPathSelectElements("//*[@Id]"))
            {
                XAttribute idAttribute = element.Attribute("Id");

                element.Add(new XAttribute(xmlidAttribute, idAttribute.Value));
                element.Add(new XAttribute(xmlidrefAttribute, idAttribute.Value));
            }

            return document;
        }
    }
}
