/*
 * A list of edge rules that can merge in the rules of one network from another collection.
 * Matching rules are updated in place. New rules are appended, and rules no longer present are
 * only flagged, never removed.
 */
using SelviTix.Modeler.Core.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class EdgeRuleCollection: List<EdgeRuleRep>
    {
        /// <summary>
        /// Compares ids, ignoring case, between live rules of network gn here and live rules in
        /// otherCollection, which is not filtered by network. Example: current {a,b} and other
        /// {B,c} update b from B, add c with IsNew = compare, and flag a as IsMissingFromTarget.
        /// Matched rules take the other rule's Default through UpdateValue, with the compare flag
        /// passed along, and also get its metadata copied.
        /// </summary>
        public void AddCollection(bool compare, string gn, IEnumerable<EdgeRuleRep> otherCollection)
        {
            IEnumerable<string> curVals = this.Where(w => !w.IsDeletedAnyWay && w.GeometricNetwork.ToUpper() == gn.ToUpper()).Select(w => w.Id);
            IEnumerable<string> newVals = otherCollection.Where(w => !w.IsDeletedAnyWay).Select(w => w.Id);
            IEnumerable<string> deleteVals = curVals.Except(newVals, StringComparer.OrdinalIgnoreCase);
            IEnumerable<string> addVals = newVals.Except(curVals, StringComparer.OrdinalIgnoreCase);
            IEnumerable<string> moveVals = curVals.Intersect(newVals, StringComparer.OrdinalIgnoreCase);
            foreach (string sameId in moveVals)
            {
                EdgeRuleRep curDb = this.FirstOrDefault(w => string.Equals(w.Id, sameId, StringComparison.OrdinalIgnoreCase));
                EdgeRuleRep otherDb = otherCollection.FirstOrDefault(w => string.Equals(w.Id, sameId, StringComparison.OrdinalIgnoreCase));
                curDb.Default.UpdateValue(compare, otherDb.Default.Value);
                Utils.CopyMetadata(otherDb, curDb);
            }
            foreach (string addedId in addVals)
            {
                EdgeRuleRep otherDb = otherCollection.FirstOrDefault(w => string.Equals(w.Id, addedId, StringComparison.OrdinalIgnoreCase));
                // The rule object from otherCollection is added itself, not a copy, so both
                // collections hold the same instance.
                otherDb.IsNew = compare;
                Add(otherDb);
            }
            foreach (string deletedId in deleteVals)
            {
                EdgeRuleRep curDb = this.FirstOrDefault(w => string.Equals(w.Id, deletedId, StringComparison.OrdinalIgnoreCase));
                curDb.IsMissingFromTarget = true;
            }
        }
    }
}
