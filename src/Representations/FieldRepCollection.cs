/*
 * A field list with a lookup that falls back to a previous field name, so a renamed field can
 * still be matched.
 */
using SelviTix.Modeler.Core.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class FieldRepCollection : List<FieldRep>
    {
        /// <summary>
        /// Matches by id ignoring case, trying name first. Only if that fails does it try
        /// oldFieldName, setting isRenamed to true when that match succeeds. If neither matches, it
        /// returns null with isRenamed false.
        /// </summary>
        public FieldRep FindField(string name, string oldFieldName, out bool isRenamed)
        {
            isRenamed = false;
            FieldRep fieldRep = this.FirstOrDefault(w => w.Id.ToUpper() == name.ToUpper());
            if (fieldRep != null) return fieldRep;
            FieldRep oldFieldRep = this.FirstOrDefault(w => w.Id.ToUpper() == oldFieldName.ToUpper());
            if (oldFieldRep != null) isRenamed = true;
            return oldFieldRep;
        }
    }
}
