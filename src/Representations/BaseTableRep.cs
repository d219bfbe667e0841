/*
 * Represents one table in the model, keyed by its name. The constructor creates every property
 * value wrapper and seeds the subtype list with a default subtype. Fields and required fields are
 * kept in separate collections, and AllFields merges them. AddModelNames reconciles the stored
 * model names with an incoming list: names that disappeared are flagged rather than removed, and
 * unknown names are appended.
 */
namespace SelviTix.Modeler.Core.Representations
{
    using Framework;
    using System.Collections.Generic;
    using System.Linq;

    [System.Serializable()]
    public class BaseTableRep
    : MetadataRep<string>
    {
        private FieldRepCollection _fields = new FieldRepCollection();
        private FieldRepCollection _requiredFields = new FieldRepCollection();
        private ModelNameCollection _modelNames = new ModelNameCollection();
        private List<TableSubtypeRep> _subtypes = new List<TableSubtypeRep>();
        private List<IndexRep> _indexes = new List<IndexRep>();

        public BaseTableRep(string name)
        : base(name)
        {
            FeatureDataset = new StringNoCaseValue();
            Alias = new StringValue();
            IsVersioned = new BoolNAValue();
            IsArchived = new BoolNAValue();
            HasAttachments = new BoolValue();
            IsArcFM = new BoolValue();
            GlobalIDField = new StringNoCaseValue();
            SpatialReference = new StringValue();
            FMDisplayField = new StringNullValue();
            VersionedViewName = new StringValue();
            // The default subtype uses code -1 and is added at construction, so Subtypes starts
            // with one entry before any real subtypes are added.
            var defaultSubyype = new TableSubtypeRep(name, -1);
            defaultSubyype.Description.UpdateValue(false, "Default");
            _subtypes.Add(defaultSubyype);
        }

        public StringNoCaseValue FeatureDataset { get; private set; }
        public StringValue Alias { get; private set; }
        public BoolNAValue IsVersioned { get; private set; }
        public StringValue VersionedViewName { get; private set; }
        public BoolNAValue IsArchived { get; private set; }
        public BoolValue HasAttachments { get; private set; }
        public BoolValue IsArcFM { get; private set; }
        public StringNoCaseValue GlobalIDField { get; private set; }
        public StringValue SpatialReference { get; set; }
        public StringNullValue FMDisplayField { get; private set; }

        public List<IndexRep> Indexes { get { return _indexes; } }
        /// <summary>
        /// Union drops duplicates by FieldRep equality, so a field present in both collections is
        /// yielded once.
        /// </summary>
        public IEnumerable<FieldRep> AllFields { get { return _fields.Union(_requiredFields); } }
        public FieldRepCollection Fields { get { return _fields; } }
        public FieldRepCollection RequiredFields { get { return _requiredFields; } }
        /// <summary>
        /// The table name is the Id handed to the base class.
        /// </summary>
        public string Name { get { return this.Id; } }

        /// <summary>
        /// For example, stored {A, B} and incoming {B, C} flags A as missing from target and
        /// appends C, with IsNew true unless baseRead is set.
        /// </summary>
        public void AddModelNames(IEnumerable<string> modelNames, bool baseRead)
        {
            var removedModels = _modelNames.Select(w => w.Name).Except(modelNames);
            foreach (var deletedModelName in removedModels)
            {
                // Flagged entries stay in the collection, so the next step still counts their
                // names as present.
                _modelNames.First(w => w.Name == deletedModelName).IsMissingFromTarget = true;
            }
            // Except yields distinct names, so a name repeated in the input is added only once.
            var missingModels = modelNames.Except(_modelNames.Select(w => w.Name));
            foreach (var missingModelName in missingModels)
            {
                _modelNames.Add(new ModelNameRep(missingModelName) { IsNew = !baseRead });
            }
        }
        public ModelNameCollection ModelNames { get { return _modelNames; } }
        public List<TableSubtypeRep> Subtypes { get { return _subtypes; } }
    }
}
