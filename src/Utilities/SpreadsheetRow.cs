/*
 * Pairs one spreadsheet row's cell values with a row type, as a plain holder with settable
 * properties.
 */
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelviTix.Modeler.Core.Utilities
{
    class SpreadsheetRow
    {
        public IEnumerable<object> Values { get; set; }
        public SpreadsheetRowType RowType { get; set; }
    }
}
