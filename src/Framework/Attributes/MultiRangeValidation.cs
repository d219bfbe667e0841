/*
 * Attribute holding several RangeValidation entries. They are copied into a new list, so later
 * changes to the passed sequence do not affect it.
 */
using System;
using System.Collections.Generic;

namespace SelviTix.Modeler.Core.Framework.Attributes
{
    class MultiRangeValidation : Attribute
    {
        public List<RangeValidation> Ranges { get; set; }

        public MultiRangeValidation(IEnumerable<RangeValidation> ranges)
        {
            Ranges = new List<RangeValidation>();
            Ranges.AddRange(ranges);
        }
    }
}
