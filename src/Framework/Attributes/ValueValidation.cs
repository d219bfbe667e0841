/*
 * Attributes that list the allowed values for a property, or mark it as a boolean. The values are
 * stored as one comma-joined string and split again on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Framework.Attributes
{
    class ValueValidation : Attribute
    {
        private string _values;

        public ValueValidation(string values)
        {
            _values = values;
        }

        public ValueValidation(string[] values)
        {
            _values = string.Join(",", values);
        }

        public IEnumerable<string> Values
        {
            get
            {
                // An array element that itself contains a comma comes back as two separate values.
                return _values.Split(',');
            }
        }
    }

    class BoolValidation : Attribute
    {
        public BoolValidation()
        {
        }
    }
}
