/*
 * Keeps the model names assigned to an item, with each name as its own key, and merges another
 * list of names into it. Names only in the incoming list are added with IsNew set to compare.
 * Names only in the stored list are kept and flagged IsMissingFromTarget: stored {A, B} with
 * incoming {B, C} adds C and flags A.
 */
using System.Linq;
using System.Collections.Generic;

using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class ModelNameCollection : List<ModelNameRep>
    {
        public void AddCollection(bool compare, IEnumerable<ModelNameRep> otherCollection)
        {
            IEnumerable<string> oldIdCollection = this.Select(w => w.Id);
            IEnumerable<string> newIdCollection = otherCollection.Select(w => w.Id);

            IEnumerable<string> deletedIds = oldIdCollection.Except(newIdCollection);
            IEnumerable<string> addedIds = newIdCollection.Except(oldIdCollection);

            foreach (var addedId in addedIds)
            {
                ModelNameRep addedObj = otherCollection.FirstOrDefault(w => w.Id == addedId);
                addedObj.IsNew = compare;
                this.Add(addedObj);
            }

            // deletedIds is lazy and is evaluated after the additions, but every added name is in
            // newIdCollection, so none is flagged.
            foreach (var deletedId in deletedIds)
            {
                ModelNameRep deletedObj = this.FirstOrDefault(w => w.Id == deletedId);
                deletedObj.IsMissingFromTarget = true;
            }
        }
    }

    [System.Serializable]
    public class ModelNameRep : BaseRep<string>
    {
        public ModelNameRep(string name) : base(name)
        {
        }

        public string Name
        {
            get
            {
                return this.Id;
            }
        }
    }
}
