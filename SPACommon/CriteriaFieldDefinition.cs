using SPAUtility;

namespace SPACommon
{
    /// <summary>
    /// Describes an input that the criteria requires
    /// </summary>
    /// <remarks>
    /// Fields need to be described for 2 reasons:
    /// First it allows the creation of inputs on the referenced filter's read me page where they are passed to the transmission
    /// Also if the filter is used as critieria for a report the requirements of describing possible score pages and desination file for counting the criteria relavant to the class
    /// </remarks>
    public class CriteriaFieldDefinition
    {
        /// <summary>
        /// The class the criteria refers to
        /// </summary>
        public CriteriaFieldType FieldType { get { return fieldType; } set { fieldType = value; } }

        /// <summary>
        /// The value type of the field
        /// </summary>
        public CriteriaInputType InputType { get { return inputType; } set { inputType = value; } }

        /// <summary>
        /// A place holder for designtion type that exists in old versions of the MXD program
        /// </summary>
        public CriteriaFieldDesignation Designation { get { return designation; } set { designation = value; } }

        /// <summary>
        /// These fields change only through the constructor and the property setters; nothing
        /// checks the combination of values.
        /// </summary>
        private CriteriaFieldType fieldType;
        private CriteriaInputType inputType;
        private CriteriaFieldDesignation designation;

        /// <summary>
        /// Declaring only this constructor leaves the type without a parameterless one, so every
        /// instance must be given a field type, input type and designation here.
        /// </summary>
        public CriteriaFieldDefinition(CriteriaFieldType fieldType, CriteriaInputType inputType, CriteriaFieldDesignation designation)
        {
            this.fieldType = fieldType;
            this.inputType = inputType;
            this.designation = designation;

        }
    }
}
