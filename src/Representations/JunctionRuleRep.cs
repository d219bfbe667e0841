/*
 * Keeps the junction-edge connectivity rules of geometric networks and merges a freshly read set
 * of rules for one network into the stored list. Each rule is keyed by its network, its junction
 * class and subtype, and its edge class and subtype. It carries MinE, MaxE, MinJ, MaxJ and Default
 * values that the merge updates. Rules found on both sides take values and metadata from the
 * incoming rule, new ones are added and vanished ones are only flagged.
 */
using System.Linq;
using System.Collections.Generic;

using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class JunctionRuleCollection : List<JunctionRuleRep>
    {
        /// <summary>
        /// Only stored rules of network gn take part, compared in upper case, so rules of other
        /// networks are neither updated nor flagged. Deleted rules on either side are left out.
        /// With stored {r1, r2} and incoming {r2, r3}, r2 is updated, r3 is added with IsNew set to
        /// compare and r1 is flagged as missing.
        /// </summary>
        public void AddCollection(bool compare, string gn, IEnumerable<JunctionRuleRep> otherCollection)
        {
            IEnumerable<string> oldIdCollection = this.Where(w => !w.IsDeletedAnyWay && w.GeometricNetwork.ToUpper() == gn.ToUpper()).Select(w => w.Id);
            IEnumerable<string> newIdCollection = otherCollection.Where(w => !w.IsDeletedAnyWay).Select(w => w.Id);

            IEnumerable<string> deletedIds = oldIdCollection.Except(newIdCollection);
            IEnumerable<string> addedIds = newIdCollection.Except(oldIdCollection);
            IEnumerable<string> sameIds = oldIdCollection.Intersect(newIdCollection);

            foreach (var sameId in sameIds)
            {
                JunctionRuleRep oldObj = this.FirstOrDefault(w => w.Id == sameId);
                JunctionRuleRep newObj = otherCollection.FirstOrDefault(w => w.Id == sameId);

                // Each value takes the incoming one through UpdateValue with the compare flag.
                // Then the metadata is copied from the incoming rule onto the stored one, which
                // stays in the list.
                oldObj.MinE.UpdateValue(compare, newObj.MinE.Value);
                oldObj.MaxE.UpdateValue(compare, newObj.MaxE.Value);
                oldObj.MinJ.UpdateValue(compare, newObj.MinJ.Value);
                oldObj.MaxJ.UpdateValue(compare, newObj.MaxJ.Value);
                oldObj.Default.UpdateValue(compare, newObj.Default.Value);
                Utils.CopyMetadata<string>(newObj, oldObj);
            }

            foreach (var addedId in addedIds)
            {
                JunctionRuleRep addedObj = otherCollection.FirstOrDefault(w => w.Id == addedId);
                addedObj.IsNew = compare;
                this.Add(addedObj);
            }

            // The queries are lazy, so deletedIds is evaluated after the additions. The added
            // rules are in newIdCollection and so are never flagged.
            foreach (var deletedId in deletedIds)
            {
                JunctionRuleRep deletedObj = this.FirstOrDefault(w => w.Id == deletedId);
                deletedObj.IsMissingFromTarget = true;
            }
        }
    }

    [System.Serializable]
    public class JunctionRuleRep : MetadataRep<string>
    {
        /// <summary>
        /// The key joins all five parts with "|", so rules such as class Pole1 subtype 0 and class
        /// Pole subtype 10 keep keys of their own.
        /// </summary>
        public JunctionRuleRep(string gn, string junctionFC, int junctionST, 
                               string edgeFC, int edgeST) : 
                          base(gn + "|" + junctionFC + "|" + junctionST.ToString() + "|" + edgeFC + "|" + edgeST.ToString())
        {
            this.JunctionFeatureClass = junctionFC;
            this.JunctionSubtypeCode = junctionST;
            this.EdgeFeatureClass = edgeFC;
            this.EdgeSubtypeCode = edgeST;
            this.MinE = new IntValue();
            this.MaxE = new IntValue();
            this.MinJ = new IntValue();
            this.MaxJ = new IntValue();
            this.Default = new BoolValue();
            this.GeometricNetwork = gn;
        }

        public string GeometricNetwork
        {
            get;
            private set;
        }

        public string JunctionFeatureClass
        {
            get;
            private set;
        }

        public int JunctionSubtypeCode
        {
            get;
            private set;
        }

        public string EdgeFeatureClass
        {
            get;
            private set;
        }

        public int EdgeSubtypeCode
        {
            get;
            private set;
        }

        public IntValue MinE
        {
            get;
            private set;
        }

        public IntValue MaxE
        {
            get;
            private set;
        }

        public IntValue MinJ
        {
            get;
            private set;
        }

        public IntValue MaxJ
        {
            get;
            private set;
        }

        public BoolValue Default
        {
            get;
            private set;
        }
    }
}
