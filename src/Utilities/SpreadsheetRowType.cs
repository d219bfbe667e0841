/*
 * Classifies a spreadsheet row as a warning, an error, or neither.
 */
namespace SelviTix.Modeler.Core.Utilities
{
    internal enum SpreadsheetRowType
    {
        Warning,
        Error,
        None
    }
}
