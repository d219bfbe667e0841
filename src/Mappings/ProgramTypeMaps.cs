/*
 * Defines two name maps for program types, one for tables and one for fields. Each accepts several
 * aliases when parsing and returns the first name when displaying. The maps differ in their
 * validation entries: the table map sends Validation Rule to ValidationRule, while the field map
 * has no ValidationRule key and treats Validation Rule as an alias of FieldValidationRule.
 */
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;
using System.Threading.Tasks;
using static SelviTix.Modeler.Core.Representations.FMEventsRep;

namespace SelviTix.Modeler.Core.Mappings
{
    class TableProgramTypeMap : BaseMapping1toM<ProgramType>
    {
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each program type can appear only once per
        /// map.
        /// </summary>
        public TableProgramTypeMap()
        {
            _dictionary.Add(ProgramType.Abandon, new string[] { "Abandon" });
            _dictionary.Add(ProgramType.CustomFieldEditor, new string[] { "Field Editor" });
            _dictionary.Add(ProgramType.EditTask, new string[] { "Edit Task" });
            // Example: StringToValue("on create") returns FeatureCreate, and
            // ValueToString(FeatureCreate) returns Feature Create, the first entry.
            _dictionary.Add(ProgramType.FeatureCreate, new string[] {"Feature Create", "On Create" });
            _dictionary.Add(ProgramType.FeatureDelete, new string[] { "Feature Delete", "On Delete" });
            _dictionary.Add(ProgramType.FeatureUpdate, new string[] { "Feature Update", "On Update" });
            _dictionary.Add(ProgramType.FieldValidationRule, new string[] { "Field Validation Rule"});
            _dictionary.Add(ProgramType.RelationshipCreate, new string[] { "Relationship Create" });
            _dictionary.Add(ProgramType.RelationshipDelete, new string[] { "Relationship Delete" });
            _dictionary.Add(ProgramType.RelationshipUpdate, new string[] { "Relationship Update" });
            // The only entry holding Validation Rule in this map, so that name resolves to
            // ValidationRule rather than FieldValidationRule.
            _dictionary.Add(ProgramType.ValidationRule, new string[] { "Validation Rule" });
            _dictionary.Add(ProgramType.MobileFeatureCreate, new string[] { "Mobile Feature Create" });
            _dictionary.Add(ProgramType.MobileFeatureDelete, new string[] { "Mobile Feature Delete" });
            _dictionary.Add(ProgramType.MobileFeatureUpdate, new string[] { "Mobile Feature Update" });
        }
    }

    class FieldProgramTypeMap : BaseMapping1toM<FMEventsRep.ProgramType>
    {
        public FieldProgramTypeMap()
        {
            _dictionary.Add(ProgramType.Abandon, new string[] { "Abandon" });
            _dictionary.Add(ProgramType.CustomFieldEditor, new string[] { "Field Editor" });
            _dictionary.Add(ProgramType.EditTask, new string[] { "Edit Task" });
            _dictionary.Add(ProgramType.FeatureCreate, new string[] { "Feature Create", "On Create" });
            _dictionary.Add(ProgramType.FeatureDelete, new string[] { "Feature Delete", "On Delete" });
            _dictionary.Add(ProgramType.FeatureUpdate, new string[] { "Feature Update", "On Update" });
            // Here Validation Rule parses to FieldValidationRule. ValueToString(ValidationRule)
            // throws, because that key is absent from this map.
            _dictionary.Add(ProgramType.FieldValidationRule, new string[] { "Field Validation Rule", "Validation Rule" });
            _dictionary.Add(ProgramType.RelationshipCreate, new string[] { "Relationship Create" });
            _dictionary.Add(ProgramType.RelationshipDelete, new string[] { "Relationship Delete" });
            _dictionary.Add(ProgramType.RelationshipUpdate, new string[] { "Relationship Update" });
            _dictionary.Add(ProgramType.MobileFeatureCreate, new string[] { "Mobile Feature Create" });
            _dictionary.Add(ProgramType.MobileFeatureDelete, new string[] { "Mobile Feature Delete" });
            _dictionary.Add(ProgramType.MobileFeatureUpdate, new string[] { "Mobile Feature Update" });
        }
    }
}
