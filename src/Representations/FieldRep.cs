/*
 * Holds the compared metadata of a table field. Each field has one entry of settings for each
 * table subtype plus a default entry, and each entry carries its own event programs. FieldRep
 * starts with a default FieldSubtypeRep whose subtype code is -1 and exposes it through
 * DefaultSubtype. HasChanges reads that entry together with the owning table's subtype-field
 * setting. FieldSubtypeRep reports changes to its own values and also takes on the new or missing
 * state of its field and table subtype. AddModelNames and FMEventsRep.AddCollection match incoming
 * items by key, add the ones not yet present and flag the ones that disappeared instead of
 * removing them.
 */
using System.Linq;
using System.Collections.Generic;

using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [System.Serializable]
    public class FieldRep : MetadataRep<string>
    {
        /// <summary>
        /// The owning table. Only when it is a TableRep can this field be the table's subtype field
        /// (see IsSubtype).
        /// </summary>
        private BaseTableRep _tableRep;

        /// <summary>
        /// The constructor puts the default entry with code -1 here first. Lookups by code use
        /// FirstOrDefault, so a later entry with code -1 would never be found.
        /// </summary>
        private List<FieldSubtypeRep> _subtypeReps = new List<FieldSubtypeRep>();

        public FieldRep(BaseTableRep tableRep, string id) : base(id)
        {
            _tableRep = tableRep;
            // A null TableSubtypeRep gives the entry subtype code -1, which DefaultSubtype and
            // HasChanges look up.
            _subtypeReps.Add(new FieldSubtypeRep(this, null));
            this.Length = new IntValue();
            this.Type = new StringNoCaseValue();
            this.Alias = new StringValue();
            // A new field starts as nullable and not required until read values replace these
            // settings.
            this.AllowNulls = new BoolValue(true);
            this.IsRequired = false;
            this.PrecisionScale = new StringBlankValue();
        }

        /// <summary>
        /// The field name is the key passed to the base, and every FieldSubtypeRep key is built
        /// from it.
        /// </summary>
        public string Name
        {
            get { return this.Id; }
        }

        public StringNoCaseValue Type
        {
            get;
            private set;
        }

        public IntValue Length
        {
            get;
            private set;
        }

        public StringBlankValue PrecisionScale
        {
            get;
            private set;
        }

        public StringValue Alias
        {
            get;
            private set;
        }

        public BoolValue AllowNulls
        {
            get;
            private set;
        }

        public bool IsRequired
        {
            get;
            set;
        }

        public bool Recreated
        {
            get;
            set;
        }

        /// <summary>
        /// A field counts as changed when its own values changed, when it is the table's subtype
        /// field and that table setting changed, or when the default entry's Domain or DefaultValue
        /// changed. Entries other than -1 are not read here; they report through their own
        /// HasChanges.
        /// </summary>
        public override bool HasChanges()
        {
            bool subtypeChanged;
            bool isSubtype = this.IsSubtype(out subtypeChanged);

            return base.HasChanges() || (isSubtype && subtypeChanged) ||
                   this.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1).Domain.Changed ||
                   this.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1).DefaultValue.Changed;
        }

        public override bool IsSameID(string id)
        {
            return base.IsSameID(id);
        }

        /// <summary>
        /// Compares the field name with the table's subtype field name in upper case, so field
        /// "status" against "STATUS" gives true. Only then does it report whether that table
        /// setting changed. For a table that is not a TableRep, both outputs stay false.
        /// </summary>
        public bool IsSubtype(out bool subtypeChanged)
        {
            bool isSubtype = false;
            subtypeChanged = false;
            if (this._tableRep is TableRep)
            {
                isSubtype = this.Name.ToUpper() == ((TableRep) this._tableRep).SubtypeField.Value.ToUpper();
                if (isSubtype)
                {
                    subtypeChanged = ((TableRep) this._tableRep).SubtypeField.Changed;
                }
            }
            return isSubtype;
        }

        /// <summary>
        /// Names that disappeared stay in this list, flagged as missing, rather than being removed.
        /// </summary>
        private ModelNameCollection _modelNames = new ModelNameCollection();

        /// <summary>
        /// Merges the current list of model names. With {A, B} stored and {B, C} passed in, A is
        /// flagged IsMissingFromTarget, C is added and B is left as it is. Added names are marked
        /// new only when baseRead is false.
        /// </summary>
        public void AddModelNames(IEnumerable<string> modelNames, bool baseRead)
        {
            var deletedModelNames = this._modelNames.Select(w => w.Name).Except(modelNames);
            foreach (var deletedModelName in deletedModelNames)
            {
                // First cannot come up empty here, because each deleted name was taken from
                // _modelNames.
                this._modelNames.First(w => w.Name == deletedModelName).IsMissingFromTarget = true;
            }

            var addedModelNames = modelNames.Except(this._modelNames.Select(w => w.Name));
            foreach (var addedModelName in addedModelNames)
            {
                this._modelNames.Add(new ModelNameRep(addedModelName)
                                     {
                                         IsNew = !baseRead
                                     });
            }
        }

        public ModelNameCollection ModelNames
        {
            get
            {
                return this._modelNames;
            }
        }

        public List<FieldSubtypeRep> SubtypeProperties
        {
            get
            {
                return this._subtypeReps;
            }
        }

        /// <summary>
        /// Returns the entry the constructor created with subtype code -1.
        /// </summary>
        public FieldSubtypeRep DefaultSubtype
        {
            get
            {
                return this.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1);
            }
        }
    }

    /// <summary>
    /// Holds the settings of one field for one table subtype, keyed by the pair of field name and
    /// subtype code.
    /// </summary>
    [System.Serializable]
    public class FieldSubtypeRep : MetadataRep<KeyValuePair<string, int>>
    {
        private FieldRep _fieldRep;

        private TableSubtypeRep _subtypeRep;

        /// <summary>
        /// Each entry keeps its own event programs, separate from those of other subtypes of the
        /// same field.
        /// </summary>
        private FMEventsRep _eventsRep = new FMEventsRep();

        /// <summary>
        /// A null subtypeRep gives code -1, which marks the field's default entry. Field "STATUS"
        /// with subtype code 3 gets the key (STATUS, 3).
        /// </summary>
        public FieldSubtypeRep(FieldRep fieldRep, TableSubtypeRep subtypeRep) : base(new KeyValuePair<string, int>(fieldRep.Name, subtypeRep == null ? -1 : subtypeRep.SubtypeCode))
        {
            this.Visible = new BoolValue(true);
            this.Editable = new BoolValue(true);
            this.AllowNulls = new BoolValue(true);
            this.AllowMassUpdate = new BoolNullValue();
            this.ClearOnCreate = new BoolValue(false);
            this.Domain = new StringNoCaseValue("");
            this.DefaultValue = new StringValue("");
            this.Index = new IntNullValue();

            this._fieldRep = fieldRep;
            this._subtypeRep = subtypeRep;
        }

        public override bool HasChanges()
        {
            // Once the field is deleted, none of its entries report changes, whatever their
            // values.
            if (this._fieldRep.IsDeletedAnyWay)
                return false;

            bool hasChanges = base.HasChanges();

            // A new or missing table subtype, or a new or missing field, marks the entry as
            // changed even when its own values match.
            if (this._subtypeRep != null)
                hasChanges = hasChanges || this._subtypeRep.IsNew || this._subtypeRep.IsMissingFromTarget;

            hasChanges = hasChanges || this._fieldRep.IsNew || this._fieldRep.IsMissingFromTarget;
            return hasChanges;
        }

        /// <summary>
        /// Returns the int half of the key, which is -1 for the default entry.
        /// </summary>
        public int SubtypeCode
        {
            get
            {
                return this.Id.Value;
            }
        }

        public StringNoCaseValue Domain
        {
            get;
            private set;
        }

        public StringValue DefaultValue
        {
            get;
            private set;
        }

        public IntNullValue Index
        {
            get;
            private set;
        }

        public BoolValue Visible
        {
            get;
            private set;
        }

        public BoolValue Editable
        {
            get;
            private set;
        }

        public BoolValue AllowNulls
        {
            get;
            private set;
        }

        public BoolNullValue AllowMassUpdate
        {
            get;
            private set;
        }

        public BoolValue ClearOnCreate
        {
            get;
            private set;
        }

        public FMEventsRep Events
        {
            get
            {
                return this._eventsRep;
            }
        }
    }

    /// <summary>
    /// Holds the event programs attached to a field entry or a relationship class, merged by
    /// ProgramRepKey.
    /// </summary>
    [System.Serializable]
    public class FMEventsRep
    {
        public FMEventsRep()
        {
            this.Programs = new List<ProgramRep>();
        }

        public List<ProgramRep> Programs
        {
            get;
            set;
        }

        /// <summary>
        /// Merges otherCollection into Programs by key. With old {A, B} and new {B, C}, C is added
        /// with IsNew set to compare, A is flagged IsMissingFromTarget and B is left as it is.
        /// Except and Intersect use ProgramRepKey's own equality, which matches keys of the same
        /// program type by class ID or by program name.
        /// </summary>
        public void AddCollection(bool compare, IEnumerable<ProgramRep> otherCollection)
        {
            List<ProgramRepKey> oldIdCollection = this.Programs.Select(w => w.Id).ToList();
            List<ProgramRepKey> newIdsCollection = otherCollection.Select(w => w.Id).ToList();

            List<ProgramRepKey> deletedIds = oldIdCollection.Except(newIdsCollection).ToList();
            List<ProgramRepKey> addedIds = newIdsCollection.Except(oldIdCollection).ToList();
            List<ProgramRepKey> sameIds = oldIdCollection.Intersect(newIdsCollection).ToList();

            foreach (var sameId in sameIds)
            {
                var oldObj = this.Programs.FirstOrDefault(w => w.Id == sameId);
                var newObj = otherCollection.FirstOrDefault(w => w.Id == sameId);
            }

            foreach (var addedId in addedIds)
            {
                // The incoming instance itself goes into Programs, so its IsNew flag is set on
                // that object.
                ProgramRep addedObj = otherCollection.FirstOrDefault(w => w.Id == addedId);
                addedObj.IsNew = compare;
                this.Programs.Add(addedObj);
            }

            foreach (var deletedId in deletedIds)
            {
                ProgramRep deletedObj = this.Programs.FirstOrDefault(w => w.Id == deletedId);
                deletedObj.IsMissingFromTarget = true;
            }
        }

        private sealed class CompareProgramRepKey : IEqualityComparer<ProgramRepKey>
        {
            public bool Equals(ProgramRepKey x, ProgramRepKey y)
            {
                if (x.ProgramType == y.ProgramType && (x.ProgramName == y.ProgramName || x.ClassID == y.ClassID))
                    return true;
                return false;
            }

            public int GetHashCode(ProgramRepKey obj)
            {
                return 1;
            }
        }

        /// <summary>
        /// Lists the kinds of program a key can name. Key equality checks the type first, so keys
        /// of different types never match.
        /// </summary>
        public enum ProgramType
        {
            FeatureCreate,
            FeatureUpdate,
            CustomFieldEditor,
            FieldValidationRule,
            ValidationRule,
            FeatureDelete,
            Abandon,
            RelationshipCreate,
            RelationshipDelete,
            RelationshipUpdate,
            EditTask,
            MobileFeatureCreate,
            MobileFeatureUpdate,
            MobileFeatureDelete
        }
    }
}
