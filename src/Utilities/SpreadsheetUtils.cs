/*
 * Writes report workbooks through NPOI. CreateSpreadsheet makes a workbook with its author set,
 * each WriteSheet call adds one filled and formatted sheet to it, and SaveWorkbook writes the
 * whole workbook to a file, so every sheet must be written before saving.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;

namespace SelviTix.Modeler.Core.Utilities
{
    /// <summary>
    /// Report workbooks: one sheet per check, a bold header row and one row per finding, shaded
    /// by its row type.
    /// </summary>
    internal static class SpreadsheetUtils
    {
        public static IWorkbook CreateSpreadsheet(string path)
        {
            IWorkbook wb = NPOIHelper.CreateWorkbook(path);
            NPOIHelper.SetAuthor(wb);
            return wb;
        }

        public static void SaveWorkbook(IWorkbook wb, string path)
        {
            // FileMode.Create overwrites a file that already exists at the path.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                wb.Write(stream);
            }
        }

        public static void WriteSheet(IWorkbook wb, string sheetName, string[] columns, IEnumerable<SpreadsheetRow> rows)
        {
            ISheet sheet = wb.CreateSheet(Utils.GetValidSheetName(wb, sheetName));
            IRow header = Utils.CreateRow(sheet, 0, columns.Length);
            for (int i = 0; i < columns.Length; i++)
                header.Cells[i].SetCellValue(columns[i]);

            // New fill styles are made on each call, so every sheet adds two styles to the
            // workbook; rows of any other type get no style and keep the default look.
            var styles = new Dictionary<SpreadsheetRowType, ICellStyle>();
            styles[SpreadsheetRowType.Warning] = CreateFillStyle(wb, NPOIHelper.LightYellow);
            styles[SpreadsheetRowType.Error] = CreateFillStyle(wb, NPOIHelper.LightRed);

            // Row 0 is the header, so findings start at row 1.
            int rowIndex = 1;
            foreach (var spreadsheetRow in rows)
            {
                object[] values = spreadsheetRow.Values.ToArray();
                IRow row = Utils.CreateRow(sheet, rowIndex++, values.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    // Ints and doubles are stored as numeric cells so they sort and filter as
                    // numbers; a null value leaves the cell empty.
                    if (values[i] is int || values[i] is double)
                        row.Cells[i].SetCellValue(System.Convert.ToDouble(values[i]));
                    else if (values[i] != null)
                        row.Cells[i].SetCellValue(values[i].ToString());
                    // The fill is set even on empty cells, so a warning or error row is shaded
                    // across all of its columns.
                    if (styles.ContainsKey(spreadsheetRow.RowType))
                        row.Cells[i].CellStyle = styles[spreadsheetRow.RowType];
                }
            }

            // Header formatting, the filter and column sizing come after all rows are written, so
            // they work on the filled sheet.
            Utils.MakeHeaderBold(sheet);
            Utils.SetAutoFilter(sheet);
            Utils.AutosizeColumns(sheet);
        }

        private static ICellStyle CreateFillStyle(IWorkbook wb, System.Drawing.Color color)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, color);
            return style;
        }
    }
}
