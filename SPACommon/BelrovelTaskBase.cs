/*
 * An abstract base for task drivers that holds one task's schedule values as plain
 * auto-properties. Recognising a tool's task object, converting it and copying are left to derived
 * classes. Initialize puts the error flags, the message and the outline children back to their
 * empty state. The class is marked Serializable, and XmlIgnore keeps the child list and the update
 * callback out of XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// Holds the values of an extracted task; task drivers derive from it and fill it in Convert.
    /// </summary>
    [Serializable]
    public abstract class BelrovelTaskBase : IBelrovelTask
    {
        private List<IBelrovelTask> outlineChildren;

        public string ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        public double Duration { get; set; }
        public string Predecessors { get; set; }
        public string ResourceNames { get; set; }
        public int PercentComplete { get; set; }
        public bool Summary { get; set; }
        public bool ExternalTask { get; set; }
        public ConstraintType ConstraintType { get; set; }
        public DateTime StatusDate { get; set; }

        /// <summary>
        /// The child list is created on first read; Initialize sets the field back to null, so the
        /// next read after it gives a new empty list.
        /// </summary>
        [XmlIgnore]
        public List<IBelrovelTask> OutlineChildren
        {
            get
            {
                if (outlineChildren == null)
                {
                    outlineChildren = new List<IBelrovelTask>();
                }
                return outlineChildren;
            }
        }

        /// <summary>
        /// The setters are protected, so only derived classes can report errors and warnings.
        /// </summary>
        public bool HadError { get; protected set; }
        public bool HadWarning { get; protected set; }
        public string LastMessage { get; protected set; }

        /// <summary>
        /// A delegate property rather than an event: assigning it replaces any earlier handler, and
        /// anyone holding the task can invoke it.
        /// </summary>
        [XmlIgnore]
        public EventHandler<TaskExtractionArgs> ExtractionUpdate { get; set; }

        public abstract bool CanConvert(object task);

        public abstract bool Convert(object task, string fileName, Dictionary<string, string> filteredTasks);

        public abstract IBelrovelTask Copy();

        /// <summary>
        /// An override that does not call this base leaves error flags, message and children from
        /// the previous conversion in place.
        /// </summary>
        public virtual void Initialize()
        {
            HadError = false;
            HadWarning = false;
            LastMessage = "";
            outlineChildren = null;
        }
    }
}
