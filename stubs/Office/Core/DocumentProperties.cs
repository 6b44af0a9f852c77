// Stand-in for the document property collection of Microsoft.Office.Core (office.dll), as a
// document's CustomDocumentProperties returns it. It keeps the properties in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public class DocumentProperties : IEnumerable
    {
        private readonly List<DocumentProperty> _properties = new List<DocumentProperty>();

        /// <summary>
        /// Index is a property name (ignoring case) or a position from 1. A missing property throws.
        /// </summary>
        public DocumentProperty this[object Index]
        {
            get
            {
                DocumentProperty property = Index is int position
                    ? _properties.ElementAtOrDefault(position - 1)
                    : _properties.FirstOrDefault(p => String.Equals(p.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase));
                if (property == null) throw new ArgumentException("No document property " + Index);
                return property;
            }
        }

        /// <summary>
        /// Type is an MsoDocProperties value; the value is kept as given.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            var property = new DocumentProperty(this, Name, Value);
            _properties.Add(property);
            return property;
        }

        internal void Remove(DocumentProperty property)
        {
            _properties.Remove(property);
        }

        /// <summary>
        /// Enumerates a copy, so a property can be deleted inside a foreach, as with the COM collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _properties.ToList().GetEnumerator();
        }
    }

    public class DocumentProperty
    {
        private readonly DocumentProperties _parent;

        internal DocumentProperty(DocumentProperties parent, string name, object value)
        {
            _parent = parent;
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public dynamic Value { get; private set; }

        public void Delete()
        {
            _parent.Remove(this);
        }
    }
}
