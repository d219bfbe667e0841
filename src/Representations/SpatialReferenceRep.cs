/*
 * Holds a spatial reference under its name, with SRInfo as its one tracked value.
 */
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class SpatialReferenceRep : MetadataRep<string>
    {
        public SpatialReferenceRep(string name) : base(name)
        {
            this.SRInfo = new StringNoCaseValue();
        }

        public string Name
        {
            get { return this.Id; }
        }

        public StringNoCaseValue SRInfo
        {
            get;
            private set;
        }
    }
}
