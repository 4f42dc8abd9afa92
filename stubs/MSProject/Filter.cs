// Stands in for Microsoft Project's task filters: tests of a field against a value ("equals", "is less than", ...)
// joined by "And"/"Or" from left to right.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Interop.MSProject
{
    internal partial class Filter
    {
        public const string AllTasks = "All Tasks";

        private static readonly string[] TestNames = { "equals", "does not equal", "is less than", "is less than or equal to",
            "is greater than", "is greater than or equal to", "contains", "does not contain" };

        private List<string[]> tests = new List<string[]>();

        public bool ShowSummaryTasks { get; set; }

        public void AddTest(string field, string test, object value, string operation)
        {
            // Only these eight tests are accepted, compared case-insensitively. Project also
            // offers tests such as "is within" and "is not within", which throw here.
            if (Array.IndexOf(TestNames, (test ?? "").ToLowerInvariant()) < 0)
            {
                throw new System.Runtime.InteropServices.COMException("Unknown test \"" + test + "\".");
            }
            tests.Add(new string[] { field, test, Convert.ToString(value, CultureInfo.InvariantCulture), operation });
        }

        public bool Passes(Task task)
        {
            bool result = true;
            for (int i = 0; i < tests.Count; i++)
            {
                bool passed = Evaluate(task.GetFieldValue(tests[i][0]), tests[i][1], tests[i][2]);
                if (i == 0)
                {
                    result = passed;
                }
                else if (string.Equals(tests[i][3], "Or", StringComparison.OrdinalIgnoreCase))
                {
                    result = result || passed;
                }
                else
                {
                    result = result && passed;
                }
            }
            return result;
        }

        private static bool Evaluate(object fieldValue, string test, string value)
        {
            int compare;
            double number;
            DateTime date;
            if (fieldValue is bool)
            {
                bool wanted = value == "1" || string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                compare = ((bool)fieldValue).CompareTo(wanted);
            }
            else if (fieldValue is DateTime && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                compare = ((DateTime)fieldValue).CompareTo(date);
            }
            else if (fieldValue is double && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                compare = ((double)fieldValue).CompareTo(number);
            }
            else
            {
                string text = Convert.ToString(fieldValue, CultureInfo.InvariantCulture);
                switch (test.ToLowerInvariant())
                {
                    case "contains":
                        return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                    case "does not contain":
                        return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) < 0;
                }
                compare = string.Compare(text, value, StringComparison.OrdinalIgnoreCase);
            }

            switch (test.ToLowerInvariant())
            {
                case "equals":
                    return compare == 0;
                case "does not equal":
                    return compare != 0;
                case "is less than":
                    return compare < 0;
                case "is less than or equal to":
                    return compare <= 0;
                case "is greater than":
                    return compare > 0;
                default:
                    return compare >= 0;
            }
        }
    }
}
