/*
 * Describes a table index keyed by its field list: the Fields string is the Id, so two indexes on
 * the same fields are one entry. Name is a plain string outside the key and outside the tracked
 * values.
 */
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class IndexRep : MetadataRep<string>
    {
        public IndexRep(string fields) : base(fields)
        {
            this.IsAscending = new BoolValue();
            this.IsUnique = new BoolValue();
        }

        public string Fields
        {
            get
            {
                return this.Id;
            }
        }

        public BoolValue IsAscending
        {
            get;
            private set;
        }

        public BoolValue IsUnique
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
