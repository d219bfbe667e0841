/*
 * Describes one dataset keyed by its name. It has an Owner string set by callers and a
 * SpatialReference wrapper that starts empty and can be replaced.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class FeatureDatasetRep : MetadataRep<string>
    {
        public FeatureDatasetRep(string name)
            : base(name)
        {
            SpatialReference = new StringValue();
        }

        public string Name
        {
            get { return Id; }
        }

        public string Owner { get; set; }
        public StringValue SpatialReference { get; set; }
    }
}
