/*
 * Nullable int where a null update is ignored and the current value is kept. A first value set
 * over null is taken without flagging a change.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class IntNullValue : BaseValue<int?>
    {
        public IntNullValue() : base() { }
        public IntNullValue(int? val) : base(val) { }

        public override void UpdateValue(bool detectChanges, int? value)
        {
            if (Value == null) detectChanges = false;
            if (value != null)
            {
                base.UpdateValue(detectChanges, value);
            }
        }
    }
}
