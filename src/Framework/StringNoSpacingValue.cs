/*
 * String compared after trimming and removing every carriage return and line feed, so "a" and "b"
 * split by a line break match "ab". Inner spaces and letter case still count.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class StringNoSpacingValue : BaseValue<string>
    {
        //will ignore carriage returns too
        public StringNoSpacingValue() : base() { }
        public StringNoSpacingValue(string val) : base(val) { }

        public override bool ObjectsMatch(string val1, string val2)
        {
            if (val1 == val2) return true;
            else if (val1 == null || val2 == null) return false;
            else return (val1.Trim().Replace("\n", "").Replace("\r", "") == val2.Trim().Replace("\n", "").Replace("\r", ""));
        }
    }
}
