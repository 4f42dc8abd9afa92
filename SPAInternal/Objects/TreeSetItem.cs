using System;
using System.Collections.Generic;

namespace SPAInternal.Objects
{
    /// <summary>
    /// A node of the tree of analysis, project and report sets (saved by TreeSetItemManager).
    /// </summary>
    [Serializable]
    public class TreeSetItem
    {
        /// <summary>
        /// Created empty on first read, so a tree can be built or deserialized without null checks.
        /// A leaf has an empty list, not null.
        /// </summary>
        private List<TreeSetItem> children;

        public string Name { get; set; }
        public string Id { get; set; }
        public SetItemType SetType { get; set; }

        public List<TreeSetItem> Children
        {
            get
            {
                if (children == null)
                {
                    children = new List<TreeSetItem>();
                }
                return children;
            }
            set { children = value; }
        }
    }
}
