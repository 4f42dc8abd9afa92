// Stands in for the shared Office library (Microsoft.Office.Core): the tri-state and shape type values the project
// passes to PowerPoint, and the one-based collection the Word, Excel and PowerPoint stand-ins share.
// Nothing here is loaded from or saved to a file.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        /// <summary>
        /// Only two values, unlike Office, which also has msoCTrue, msoTriStateMixed and
        /// msoTriStateToggle.
        /// </summary>
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1
    }

    public enum MsoLineStyle
    {
    }

    /// <summary>
    /// A live, one-based view of the items a document part holds; enumerating walks the items as they were when it began.
    /// </summary>
    public class ItemList<T> : IEnumerable<T>
    {
        internal List<T> items;

        internal ItemList(List<T> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index - 1]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
