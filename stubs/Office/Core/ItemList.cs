// Part of the Office stand-ins: the items of a COM collection of the Excel and Word stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The items of a collection, used from several threads. Items is a copy, so a foreach over it
    /// may add and delete, as over Excel's COM collections.
    /// </summary>
    internal class ItemList<T>
    {
        private readonly List<T> _items = new List<T>();

        public List<T> Items
        {
            get { lock (_items) return _items.ToList(); }
        }

        public void Add(T item)
        {
            lock (_items) _items.Add(item);
        }

        public bool Remove(T item)
        {
            lock (_items) return _items.Remove(item);
        }

        /// <summary>
        /// A 1-based position, as COM collections count.
        /// </summary>
        public T At(object index)
        {
            return At(Items, index);
        }

        public static T At(List<T> items, object index)
        {
            int position = Convert.ToInt32(index);
            if (position < 1 || position > items.Count) throw new COMException("The index is out of range.", unchecked((int)0x8002000B));
            return items[position - 1];
        }
    }
}
