/*
 * Describes one output: whether it is displayed, whether it is written to a named file, its input
 * and display names, and an image.
 */
using System;

namespace SPACommon.Objects {
    public class OutputDefinition {

        public string Id { get; private set; }
        public bool HasOutputDisplay { get; set; }
        public bool HasOutputFile { get; set; }
        public string OutputFileName { get; set; }
        public string InputName { get; set; }
        public string DisplayName { get; set; }

        public string SmallImageFile { get; set; }

        public OutputDefinition() {
            // A new GUID string is assigned here, and the private setter means nothing outside the
            // class can change it afterwards.
            Id = Guid.NewGuid().ToString();
        }
    }
}
