using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class BoolNullValue : BaseValue<bool?>
    {
        public BoolNullValue() : base() { }
        public BoolNullValue(bool val) : base(val) { }

        /// <summary>
        /// A null new value is ignored and keeps the original. A null original accepts a new value
        /// without marking a change.
        /// </summary>
        public override void UpdateValue(bool detectChanges, bool? value)
        {
            if (Value == null) detectChanges = false; //if orig is null and new is not, consider this not changed
            if(value != null)
            {
                base.UpdateValue(detectChanges, value);
            }
        }
    }
}
