/*
 * Non-nullable double compared with exact equality, with no rounding tolerance.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class DoubleValue : BaseValue<double>
    {
        public DoubleValue() : base() { }
        public DoubleValue(double val) : base(val) { }
    }
}
