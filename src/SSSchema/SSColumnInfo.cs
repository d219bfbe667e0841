using System.Collections.Generic;

namespace SelviTix.Modeler.Core.SSSchema
{
    /// <summary>
    /// A sheet column as GetColumns reads it from a schema constant: its header text and the one
    /// validation the export adds to it.
    /// </summary>
    public class SSColumnInfo
    {
        public enum SSValidationType
        {
            None,
            Boolean,
            Values,
            Range
        }

        public string Name { get; set; }
        public SSValidationType ValidationType { get; set; }
        public IEnumerable<string> ValidValues { get; set; }
        public IEnumerable<SSRangeProperties> RangeProperties { get; set; }
    }
}
