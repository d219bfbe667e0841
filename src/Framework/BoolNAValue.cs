/*
 * Nullable boolean whose comparisons are skipped while the current value is null, so the first
 * non-null value is taken without marking a change. Replacing a value with null is still compared
 * and flags a change.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class BoolNAValue : BaseValue<bool?>
    {
        public BoolNAValue() : base() { }
        public BoolNAValue(bool val) : base(val) { }

        public override void UpdateValue(bool detectChanges, bool? value)
        {
            if (Value != null) //orig has a value, but new might not
            {
                base.UpdateValue(detectChanges, value);
            } else
            {
                base.UpdateValue(false, value);
            }
            
        }
    }
}
