/*
 * An attribute that attaches one text description to whatever it marks.
 */
using System;

namespace SPACommon {
    public class EnumDescription : Attribute {
        public string Text { get; set; }

        public EnumDescription(string text) {
            Text = text;
        }
    }
}
