/*
 * Pairs six ProgramType values with readable labels by filling the inherited _dictionary in the
 * constructor; the static import lets ProgramType be named without its FMEventsRep prefix.
 */
using static SelviTix.Modeler.Core.Representations.FMEventsRep;

namespace SelviTix.Modeler.Core.Mappings
{
    /// <summary>
    /// mapping section for the program type code
    /// </summary>
    internal class ProgramTypeMap:BaseMapping<ProgramType>
    {
        public ProgramTypeMap()
        {
            // Each label is the member name split into words, e.g. OnCreate gives "On Create"; a
            // ProgramType member not added here gets no entry in this map.
            _dictionary.Add(ProgramType.OnCreate, "On Create");
            _dictionary.Add(ProgramType.OnUpdate, "On Update");
            _dictionary.Add(ProgramType.OnDelete, "On Delete");
            _dictionary.Add(ProgramType.FieldEditor, "Field Editor");
            _dictionary.Add(ProgramType.ValidationRule, "Validation Rule");
            _dictionary.Add(ProgramType.Abandon, "Abandon");
        }
    }
}
