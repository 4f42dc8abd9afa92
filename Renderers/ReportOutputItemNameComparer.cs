/*
 * Treats two report items as equal when their Criteria.Name strings compare equal, hashing by that
 * name so the comparer can key sets, dictionaries or Distinct.
 */
using System;
using System.Collections.Generic;
using SPACommon.Objects;

namespace Renderers
{
    public class ReportOutputItemNameComparer : IEqualityComparer<SPACommon.Objects.ReportOutputItem>
    {
        public bool Equals(ReportOutputItem x, ReportOutputItem y)
        {
            return (String.Compare(x.Criteria.Name, y.Criteria.Name) == 0);
        }

        public int GetHashCode(ReportOutputItem item)
        {
            return item.Criteria.Name.GetHashCode();
        }

    }
}
