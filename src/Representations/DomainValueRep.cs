/*
 * Holds one coded domain value. The code is the string id, read through Value, and Description is
 * a separate wrapper that starts empty.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class DomainValueRep : MetadataRep<string>
    {
        public DomainValueRep(string val)
            : base(val)
        {
            Description = new StringValue();
        }

        public string Value
        {
            get { return Id; }
        }

        public StringValue Description { get; private set; }
    }
}
