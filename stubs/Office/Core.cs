// Stand-in for Office's core types (Microsoft.Office.Core) that the add-in uses: document
// properties, custom XML parts, COM add-ins and the ribbon control size.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public class DocumentProperty
    {
        internal DocumentProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> parts = new List<CustomXMLPart>();

        public CustomXMLPart Add(string XML, object SchemaCollection = null)
        {
            var part = new CustomXMLPart(this, XML);
            parts.Add(part);
            return part;
        }

        internal void Remove(CustomXMLPart part) => parts.Remove(part);

        public IEnumerator GetEnumerator() => parts.ToList().GetEnumerator();
    }

    public class CustomXMLPart
    {
        private readonly CustomXMLParts owner;

        internal CustomXMLPart(CustomXMLParts owner, string xml)
        {
            this.owner = owner;
            XML = xml;
            NamespaceURI = XDocument.Parse(xml).Root?.Name.NamespaceName ?? string.Empty;
        }

        public string XML { get; }

        /// <summary>The namespace of the part's root element.</summary>
        public string NamespaceURI { get; }

        public void Delete() => owner.Remove(this);
    }

    /// <summary>Application.COMAddIns: each loaded add-in's automation object, found by ProgId.</summary>
    public class COMAddIns
    {
        private readonly Dictionary<string, COMAddIn> addIns = new Dictionary<string, COMAddIn>();

        /// <summary>
        /// Only a ProgId string finds an add-in, and a number fails the cast; Office's Item also
        /// takes a 1-based position.
        /// </summary>
        public COMAddIn Item(object Index) => addIns[(string)Index];

        public void Register(string progId, object automation) => addIns[progId] = new COMAddIn { Object = automation };
    }

    public class COMAddIn
    {
        public object Object { get; internal set; }
    }
}
