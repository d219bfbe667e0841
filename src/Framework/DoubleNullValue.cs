/*
 * Nullable double compared either exactly or after rounding both sides to a fixed number of
 * decimal places. Two nulls match; one null does not.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class DoubleNullValue : BaseValue<double?>
    {
        int _decimalPlaces = -1;
        public DoubleNullValue() : base() { }
        public DoubleNullValue(double? val, int decimalPlaceRounding) : base(val)
        {
            _decimalPlaces = decimalPlaceRounding;
        }

        public DoubleNullValue(double? val) : base(val) { }

        public override bool ObjectsMatch(double? val1, double? val2)
        {
            if (val1 != null && val2 != null)
            {
                // -1 means no rounding. With 2 places, 1.234 and 1.2349 both round to 1.23 and
                // match.
                if (_decimalPlaces != -1)
                    return Math.Round(val1.Value, _decimalPlaces).Equals(Math.Round(val2.Value, _decimalPlaces));
                else
                    return val1.Value.Equals(val2.Value);
            }
            else if (val1 == null && val2 == null)
            {
                return true;
            }
            else return false;
        }
    }
}
