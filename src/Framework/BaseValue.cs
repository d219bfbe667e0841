/*
 * Wraps a single field value and tracks whether a later update differs from it. UpdateValue either
 * compares against the current value or simply overwrites it without comparing. On a mismatch it
 * records the previous value in OldValue and sets Changed. Subclasses decide what counts as equal
 * by overriding ObjectsMatch, mostly for strings (trimming, case, null and blank handling), and
 * StringNullValue skips the comparison while the current value is null.
 */
using System;

namespace SelviTix.Modeler.Core.Framework
{
    [Serializable]
    public class BaseValue<T>
    {
        private T _value;
        private T _oldValue;
        private bool _changed = false;
        private bool _wasCompared = false;

        public BaseValue() { }
        public BaseValue(T value)
        {
            _value = value;
        }

        public virtual T Value
        {
            get
            {
                return _value;
            }
        }

        public virtual T OldValue
        {
            get
            {
                return _oldValue;
            }
        }

        public bool Changed { get { return _changed; } }

        public virtual bool WasCompared { get { return _wasCompared; } }

        /// <summary>
        /// Changed is never reset once set. One mismatching update keeps the value flagged, even if
        /// a later update restores the original.
        /// </summary>
        public virtual void UpdateValue(bool detectChanges, T value)
        {
            if (detectChanges)
            {
                _wasCompared = true;

                    if (!ObjectsMatch(_value, value))
                    {
                        _changed = true;
                        _oldValue = _value;
                    }
            }
            else
            {
                // Without change detection the old value is set to the new one, so OldValue and
                // Value agree afterwards.
                _oldValue = value;
            }
            _value = value;
        }

        /// <summary>
        /// Default equality through Equals, used by the value-type wrappers such as BoolValue,
        /// IntValue and DoubleValue.
        /// </summary>
        public virtual bool ObjectsMatch(T val1, T val2)
        {
            return val1.Equals(val2);
        }

        public override string ToString()
        {
            if (_value != null) return _value.ToString();
            else return "";
        }
    }


    [Serializable]
    public class BoolValue : BaseValue<bool>
    {
        public BoolValue() : base() { }
        public BoolValue(bool val) : base(val) { }
    }


    [Serializable]
    public class IntValue : BaseValue<int>
    {
        public IntValue() : base() { }
        public IntValue(int val) : base(val) { }
    }

    [Serializable]
    public class StringNoCaseValue : BaseValue<string>
    {
        public StringNoCaseValue() : base() { }
        public StringNoCaseValue(string val) : base(val) { }

        /// <summary>
        /// Ignores case and surrounding whitespace, and treats null and empty as equal. For example
        /// " abc" and "ABC" match, but null and "x" do not.
        /// </summary>
        public override bool ObjectsMatch(string val1, string val2)
        {
            if (val1 == val2) return true;
            else if (string.IsNullOrEmpty(val1) && string.IsNullOrEmpty(val2)) return true;
            else if (val1 == null || val2 == null) return false;
            else return (val1.Trim().ToUpper() == val2.Trim().ToUpper());
        }
    }

    [Serializable]
    public class StringNullValue : BaseValue<string>
    {
        public StringNullValue() : base() { }
        public StringNullValue(string val) : base(val) { }

        /// <summary>
        /// Null on either side counts as a match, so updating to or from null never flags a change.
        /// </summary>
        public override bool ObjectsMatch(string val1, string val2)
        {
            if (val1 == val2) return true;
            else if (val1 == null || val2 == null) return true;
            else return (val1.Trim().ToUpper() == val2.Trim().ToUpper());
        }

        public override void UpdateValue(bool detectChanges, string value)
        {
            // While the current value is null the update runs without detection, which also sets
            // OldValue to the new value.
            if (Value != null) //orig has a value, but new might not
            {
                base.UpdateValue(detectChanges, value);
            }
            else
            {
                base.UpdateValue(false, value);
            }
        }
    }


    [Serializable]
    public class StringBlankValue : BaseValue<string>
    {
        //considers an empty string or null to match
        public StringBlankValue() : base() { }
        public StringBlankValue(string val) : base(val) { }

        /// <summary>
        /// A null or empty value on either side matches anything, so clearing or filling a value
        /// never counts as a change.
        /// </summary>
        public override bool ObjectsMatch(string val1, string val2)
        {
            if (val1 == val2) return true;
            else if (string.IsNullOrEmpty(val1) || string.IsNullOrEmpty(val2)) return true;
            else return (val1.Trim().ToUpper() == val2.Trim().ToUpper());
        }
    }

    [Serializable]
    public class StringValue : BaseValue<string>
    {
        public StringValue() : base() { }
        public StringValue(string val) : base(val) { }

        /// <summary>
        /// Trims whitespace but keeps case, so "Abc" and "abc" differ.
        /// </summary>
        public override bool ObjectsMatch(string val1, string val2)
        {
            if (val1 == val2) return true;
            else if (string.IsNullOrEmpty(val1) && string.IsNullOrEmpty(val2)) return true;
            else if (val1 == null || val2 == null) return false;
            else return (val1.Trim() == val2.Trim());
        }
    }
}
