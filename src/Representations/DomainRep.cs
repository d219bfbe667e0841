/*
 * Describes one domain keyed by its name. It holds coded values in Values, range bounds in
 * MinValue and MaxValue, and a Sort name in the form DomainValueList.SortBy accepts.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class DomainRep : MetadataRep<string>
    {
        DomainValueList _values = new DomainValueList();

        /// <summary>
        /// A new domain is coded-value by default, and both bounds start null. Sort "None" makes
        /// SortBy keep the list's current order.
        /// </summary>
        public DomainRep(string id)
            : base(id)
        {
            Type = new StringNoCaseValue();
            Description = new StringValue();
            IsCodedValue = new BoolValue(true);
            MinValue = new DoubleNullValue(null, 8);
            MaxValue = new DoubleNullValue(null, 8);
            Sort = "None";
        }

        public string Name
        {
            get { return Id; }
        }

        public StringNoCaseValue Type { get; private set; }

        public StringValue Description { get; private set; }

        public BoolValue IsCodedValue { get; set; }
        public DoubleNullValue MinValue { get; set; }
        public DoubleNullValue MaxValue { get; set; }
        public string Sort { get; set; }
        /// <summary>
        /// Values has no setter, so the same list instance lasts for the object's lifetime.
        /// </summary>
        public DomainValueList Values { get { return _values; } }
    }
}
