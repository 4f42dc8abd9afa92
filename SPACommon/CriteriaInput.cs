/*
 * Holds one named criteria input: its value type and its value, kept as an untyped object. It can
 * be filled through the three-argument constructor, or through the properties after the
 * parameterless one.
 */
using System;
using System.Xml.Serialization;
using SPAUtility;

namespace SPACommon
{
    [Serializable]
    public class CriteriaInput
    {
        public CriteriaInputType InputType { get { return inputType; } set { inputType = value; } }
        public object InputValue { get { return inputValue; } set { inputValue = value; } }
        public string InputName { get { return inputName; } set { inputName = value; } }

        private CriteriaInputType inputType;
        private object inputValue;
        private string inputName;
        public CriteriaInput()
        {

        }

        public CriteriaInput(string inputName, CriteriaInputType inputType, object inputValue)
        {
            this.inputName = inputName;
            this.inputType = inputType;
            this.inputValue = inputValue;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so if InputValue is a reference type, the copy and
        /// the original share the same object.
        /// </summary>
        public CriteriaInput Clone()
        {
            return this.MemberwiseClone() as CriteriaInput;
        }
    }
}
