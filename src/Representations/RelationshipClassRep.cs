/*
 * Describes a relationship class, keyed by its name. Its tracked values are the tables it links,
 * its feature dataset, path labels, message direction, cardinality, key fields and attributed
 * flag. It also carries its own event programs. Owner is a plain string and is not among the
 * tracked values.
 */
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class RelationshipClassRep : MetadataRep<string>
    {
        /// <summary>
        /// Holds the event programs of the relationship class, merged through
        /// FMEventsRep.AddCollection like those of field entries.
        /// </summary>
        private FMEventsRep _eventsRep = new FMEventsRep();

        public RelationshipClassRep(string name) : base(name)
        {
            // Every tracked value starts from its type's parameterless default until read metadata
            // fills it.
            this.RelationshipType = new StringNoCaseValue();
            this.OriginTable = new StringNoCaseValue();
            this.DestinationTable = new StringNoCaseValue();
            this.FeatureDataset = new StringNoCaseValue();
            this.ForwardPathLabel = new StringValue();
            this.BackwardPathLabel = new StringValue();
            this.MessageDirection = new StringNoCaseValue();
            this.Cardinality = new StringNoCaseValue();
            this.OriginPrimaryKey = new StringNoCaseValue();
            this.OriginForeignKey = new StringNoCaseValue();
            this.DestinationPrimaryKey = new StringNoCaseValue();
            this.DestinationForeignKey = new StringNoCaseValue();
            this.Attributed = new BoolValue();
        }

        public string Name
        {
            get { return this.Id; }
        }

        public StringNoCaseValue RelationshipType
        {
            get;
            private set;
        }

        public StringNoCaseValue OriginTable
        {
            get;
            private set;
        }
        
        public StringNoCaseValue DestinationTable
        {
            get;
            private set;
        }

        public StringNoCaseValue FeatureDataset
        {
            get;
            private set;
        }

        public BoolValue Attributed
        {
            get;
            private set;
        }

        public string Owner { get; set; }

        /// <summary>
        /// Unlike the values above, the labels, direction, cardinality and key fields have public
        /// setters, so callers can replace the value objects themselves.
        /// </summary>
        public StringValue ForwardPathLabel { get; set; }

        public StringValue BackwardPathLabel { get; set; }

        public StringNoCaseValue MessageDirection { get; set; }

        public StringNoCaseValue Cardinality { get; set; }

        public StringNoCaseValue OriginPrimaryKey { get; set; }

        public StringNoCaseValue OriginForeignKey { get; set; }

        public StringNoCaseValue DestinationPrimaryKey { get; set; }

        public StringNoCaseValue DestinationForeignKey { get; set; }

        public FMEventsRep Events
        {
            get
            {
                return this._eventsRep;
            }
        }
    }
}
