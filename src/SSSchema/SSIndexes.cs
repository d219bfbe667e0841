/*
 * Declares the header texts of the "Indexes" sheet as const strings tagged with ExcelColumn.
 * Further attributes tie "Table" to another sheet's column and mark the two "Is" columns as
 * boolean.
 */
using SelviTix.Modeler.Core.Framework.Attributes;

namespace SelviTix.Modeler.Core.SSSchema
{
    [ExcelSheet("Indexes")]
    public class SSIndexes : SSAbstract
    {
        /// <summary>
        /// Unlike the other columns, this one is limited to the FullReport export type and is
        /// excluded from a Baseline export.
        /// </summary>
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string TABLENAME = "Table";


        [ExcelColumn]
        public const string INDEXNAME = "Index Name";

        [ExcelColumn]
        public const string FIELDNAMES = "Field Names";

        [ExcelColumn]
        [BoolValidation]
        public const string ISUNIQUE = "Is Unique";

        [ExcelColumn]
        [BoolValidation]
        public const string ISASCENDING = "Is Ascending";
    }
}
