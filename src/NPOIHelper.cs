using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace SelviTix.Modeler.Core
{
    /// <summary>
    /// Workbook helpers that work for both formats: a path ending in .xlsx is an Office Open XML
    /// workbook (XSSF), any other path is an Excel 97-2003 workbook (HSSF). Colours are given as
    /// RGB; an HSSF workbook takes the nearest colour of its palette.
    /// </summary>
    public static class NPOIHelper
    {
        public static readonly Color Grey25Percent = Color.FromArgb(192, 192, 192);
        public static readonly Color Grey80Percent = Color.FromArgb(51, 51, 51);
        public static readonly Color LightGreen = Color.FromArgb(204, 255, 204);
        public static readonly Color LightOrange = Color.FromArgb(255, 204, 153);
        public static readonly Color LightRed = Color.FromArgb(255, 153, 153);
        public static readonly Color LightYellow = Color.FromArgb(255, 255, 153);

        private static bool IsXlsx(string path)
        {
            return Path.GetExtension(path).ToLower() == ".xlsx";
        }

        public static IWorkbook CreateWorkbook(string path)
        {
            if (IsXlsx(path)) return new XSSFWorkbook();
            return new HSSFWorkbook();
        }

        /// <summary>
        /// Reads the whole file, which may be open in another program, and closes it again.
        /// </summary>
        public static IWorkbook GetWorkbook(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (IsXlsx(path)) return new XSSFWorkbook(stream);
                return new HSSFWorkbook(stream);
            }
        }

        public static void SetAuthor(IWorkbook wb)
        {
            if (wb is XSSFWorkbook xssf)
            {
                xssf.GetProperties().CoreProperties.Creator = "GeoData Modeler";
            }
            else if (wb is HSSFWorkbook hssf)
            {
                hssf.CreateInformationProperties();
                hssf.SummaryInformation.Author = "GeoData Modeler";
            }
        }

        private static short GetPaletteIndex(IWorkbook wb, Color color)
        {
            return ((HSSFWorkbook)wb).GetCustomPalette().FindSimilarColor(color.R, color.G, color.B).Indexed;
        }

        public static void SetStyleColor(IWorkbook wb, ICellStyle style, Color color)
        {
            if (style is XSSFCellStyle xssfStyle)
                xssfStyle.SetFillForegroundColor(new XSSFColor(new byte[] { color.R, color.G, color.B }));
            else
                style.FillForegroundColor = GetPaletteIndex(wb, color);
        }

        public static void SetLightGrey(IWorkbook wb, ICellStyle style)
        {
            SetStyleColor(wb, style, Color.FromArgb(230, 230, 230));
        }

        public static void SetFontColor(IWorkbook wb, IFont font, Color color)
        {
            if (font is XSSFFont xssfFont)
                xssfFont.SetColor(new XSSFColor(new byte[] { color.R, color.G, color.B }));
            else
                font.Color = GetPaletteIndex(wb, color);
        }

        public static IClientAnchor CreateAnchor(IWorkbook wb, int dx1, int dy1, int dx2, int dy2, int col1, int row1, int col2, int row2)
        {
            IClientAnchor anchor = wb.GetCreationHelper().CreateClientAnchor();
            anchor.Dx1 = dx1;
            anchor.Dy1 = dy1;
            anchor.Dx2 = dx2;
            anchor.Dy2 = dy2;
            anchor.Col1 = col1;
            anchor.Row1 = row1;
            anchor.Col2 = col2;
            anchor.Row2 = row2;
            return anchor;
        }

        public static IRichTextString CreateTextString(IWorkbook wb, string text)
        {
            return wb.GetCreationHelper().CreateRichTextString(text);
        }

        /// <summary>
        /// Comments stay hidden until the cell is pointed at.
        /// </summary>
        public static void FormatComment(ISheet sheet, IComment comment)
        {
            comment.Visible = false;
        }

        /// <summary>
        /// The column from firstRow down to the last row this sheet holds.
        /// </summary>
        public static CellRangeAddress GetColumnCellRangeAddress(ISheet sheet, int firstRow, int column)
        {
            return new CellRangeAddress(firstRow, System.Math.Max(firstRow, sheet.LastRowNum), column, column);
        }

        /// <summary>
        /// The column from firstRow down to the last row the format allows, so rows added later
        /// are covered too.
        /// </summary>
        public static CellRangeAddressList GetColumnCellRangeAddressList(ISheet sheet, int firstRow, int column)
        {
            return new CellRangeAddressList(firstRow, sheet.Workbook.SpreadsheetVersion.LastRowIndex, column, column);
        }

        public static IDataValidationConstraint CreateExplicitListConstraint(IWorkbook wb, ISheet sheet, string[] values)
        {
            return sheet.GetDataValidationHelper().CreateExplicitListConstraint(values);
        }

        public static IDataValidationConstraint CreateFormulaListConstraint(IWorkbook wb, ISheet sheet, string formula)
        {
            return sheet.GetDataValidationHelper().CreateFormulaListConstraint(formula);
        }

        public static IDataValidation CreateDataValidation(IWorkbook wb, ISheet sheet, CellRangeAddressList range, IDataValidationConstraint constraint)
        {
            return sheet.GetDataValidationHelper().CreateValidation(constraint, range);
        }
    }
}
