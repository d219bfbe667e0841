/*
 * Holds the settings of one named entry as value-wrapper properties, keyed by the string id passed
 * to the base class. Name returns that id.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class AnnoClassRep : MetadataRep<string>
    {
        /// <summary>
        /// Every wrapper property gets a fresh instance here, so none is null after construction.
        /// Only FontSize and FontColor get explicit starting values, 0 and an empty string. The
        /// rest use their wrappers' parameterless constructors.
        /// </summary>
        public AnnoClassRep(string name)
            : base(name)
        {
            AnnoClassID = new IntValue();
            WhereClause = new StringNoCaseValue();
            CreateUnplacedElements = new BoolValue();
            SymbolID = new IntValue();
            Expression = new StringNoSpacingValue();
            Parser = new StringNoCaseValue();
            FontName = new StringNoCaseValue();
            FontSize = new DoubleValue(0);
            FontColor = new StringNoCaseValue("");
            HaloSize = new DoubleValue();
            UsesMaplex = new BoolValue();
            PlaceOverlappingLabels = new BoolValue();
        }

        /// <summary>
        /// AlreadyRead is a plain bool that callers set and read, and nothing in this class uses
        /// it. It starts false.
        /// </summary>
        public bool AlreadyRead { get; set; }

        public string Name
        {
            get { return Id; }
        }

        /// <summary>
        /// The wrapper properties have private setters, so callers cannot replace them. They can
        /// only use the instances created in the constructor.
        /// </summary>
        public IntValue AnnoClassID { get; private set; }
        public StringNoCaseValue WhereClause { get; private set; }
        public BoolValue CreateUnplacedElements { get; private set; }
        public IntValue SymbolID { get; private set; }
        public StringNoSpacingValue Expression { get; private set; }
        public StringNoCaseValue Parser { get; private set; }
        public StringNoCaseValue FontName { get; private set; }
        public DoubleValue FontSize { get; private set; }
        public StringNoCaseValue FontColor { get; private set; }
        public DoubleValue HaloSize { get; private set; }
        public BoolValue UsesMaplex { get; private set; }
        public BoolValue PlaceOverlappingLabels { get; private set; }
    }
}
