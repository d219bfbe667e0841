/*
 * Marks a property for spreadsheet export and records which export level it belongs to. Without an
 * argument it falls in the Baseline level.
 */
using System;

namespace SelviTix.Modeler.Core.Framework.Attributes
{
    public class ExcelColumn : Attribute
    {
        public enum ExportType
        {
            Baseline = 0,
            FullReport = 1
        }

        public ExportType ExportTypeOptions { get; set; }

        public ExcelColumn()
        {
            ExportTypeOptions = ExportType.Baseline;
        }

        public ExcelColumn(ExportType exportType)
        {
            ExportTypeOptions = exportType;
        }
    }
}
