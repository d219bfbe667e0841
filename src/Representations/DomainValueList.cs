/*
 * A list of domain values that can produce a sorted view of itself by code or description. It can
 * also check whether its current order already matches a named sort order.
 */
using SelviTix.Modeler.Core.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class DomainValueList: List<DomainValueRep>
    {
        /// <summary>
        /// Sort names match ignoring case. A null, empty, "None" or unrecognised name returns the
        /// list itself in its current order. The other four return a lazy, stable ordering by the
        /// string code Value or by Description.Value.
        /// </summary>
        public IEnumerable<DomainValueRep> SortBy(string sortType)
        {
            if (string.IsNullOrEmpty(sortType) || string.Compare(sortType, "None", true) == 0)
                return this;
            else if (string.Compare(sortType, "Code Ascending", true) == 0)
                return this.OrderBy(w => w.Value);
            else if (string.Compare(sortType, "Code Descending", true) == 0)
                return this.OrderByDescending(w => w.Value);
            else if (string.Compare(sortType, "Description Ascending", true) == 0)
                return this.OrderBy(w => w.Description.Value);
            else if (string.Compare(sortType, "Description Descending", true) == 0)
                return this.OrderByDescending(w => w.Description.Value);
            else return this;
        }

        /// <summary>
        /// Builds the non-deleted items in sorted order and in current order, then compares them
        /// position by position by reference. Example: codes "B","A" with "Code Ascending" give
        /// sorted [A,B] against current [B,A], so index 0 differs and the result is false. An
        /// unknown sort name yields the list itself, so the result is true.
        /// </summary>
        public bool IsSortedCorrectly(string sortType)
        {
            if (string.IsNullOrEmpty(sortType) || string.Compare(sortType, "None", true) == 0) return true;
            else
            {
                var sortedList = SortBy(sortType).Where(w => !w.IsDeletedAnyWay).ToList();
                var curList = this.Where(w => !w.IsDeletedAnyWay).ToList();
                bool retval = true;
                // Both lists get the same deletion filter, so their counts are equal and
                // curList[index] stays in range.
                for (int index = 0; index < sortedList.Count; index++)
                {
                    if (!object.ReferenceEquals(sortedList[index], curList[index]))
                    {
                        retval = false;
                        break;
                    }
                }
                return retval;
            }
        }
    }
}
