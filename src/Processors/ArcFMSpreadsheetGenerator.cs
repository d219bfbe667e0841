/*
 * Builds a workbook that shows, for each geodatabase feature class, the fields a user fills in for
 * each subtype. Process first writes an Info sheet with the connection name and creates the shared
 * cell styles once. It then walks tables and their subtypes in sorted order and adds one sheet per
 * chosen subtype, with one row per visible field: the field alias, the resolved default value, and
 * a cell comment that hints how the value is entered. Cell styles show whether a field is
 * editable, nullable and populated, and the workbook is saved to outputFile at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Framework;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Drawing;
using SelviTix.Modeler.Core.Utilities;

namespace SelviTix.Modeler.Core.Processors
{
    public class ArcFMSpreadsheetGenerator
    {
        public static void Process(DBRep db, string outputFile, bool deltasOnly = false)
        {
            IWorkbook wb = NPOIHelper.CreateWorkbook(outputFile);
            NPOIHelper.SetAuthor(wb);

            // ********************************************************
            // GenerateInfo worksheet
            // ********************************************************
            ISheet infoSheet = wb.CreateSheet("Info");
            // ExportInfo pre-creates five rows of two cells, but only row 0 receives a label and a
            // value.
            ExportInfo(db, infoSheet);

     

            // ********************************************************
            // GenerateFields worksheet
            // ********************************************************
            ICellStyle fieldNameRequired = FieldNameRequired(wb);
            // Each style is built once here and shared by every field sheet, since each
            // CreateCellStyle call adds another style to the workbook.
            ICellStyle fieldNameNotRequired = FieldNameNotRequired(wb);

            ICellStyle valueRequiredPopulated = ValueRequiredPopulated(wb);
            ICellStyle valueRequiredNotPopulated = ValueRequiredNotPopulated(wb);
            ICellStyle valueNotRequiredPopulated = ValueNotRequiredPopulated(wb);
            ICellStyle valueNotRequiredNotPopulated = ValueNotRequiredNotPopulated(wb);

            ICellStyle valueNotEditablePopulated = ValueNotEditablePopulated(wb);
            ICellStyle valueNotEditableNotPopulated = ValueNotEditableNotPopulated(wb);

            ICellStyle headerStyle = HeaderStyle(wb);

            // Tables are sorted by name so their sheets appear alphabetically; a table is skipped
            // unless it is both a feature class and a geodatabase table.
            foreach (var table in db.Tables.OrderBy(w => w.Name))
            {
                if (table.Type.Value != "Feature Class")
                {
                    continue;
                }

                if (!table.IsGeodatabase.Value)
                {
                    continue;
                }

                // Subtype code -1 is the default entry. Example: with only that entry (Count 1)
                // the sheet is named after the table; with other entries present, it is skipped.
                // Count 2 is read as the default plus one subtype, which also gets the plain table
                // name. Otherwise table "Poles" with code 3 and description "Wood" yields
                // "Poles-(3)-Wood".
                foreach (var tableSubtype in table.Subtypes.OrderBy(w => w.SubtypeCode))
                {
                    string sheetName = "";
                    if (tableSubtype.SubtypeCode == -1)
                    {
                        if (table.Subtypes.Count > 1)
                        {
                            continue;
                        }
                        sheetName = string.Format("{0}", table.Name);
                    }
                    else
                    {
                        if (table.Subtypes.Count == 2) //Only default and this
                        {
                            sheetName = string.Format("{0}", table.Name);
                        }
                        else
                        {
                            sheetName = string.Format("{0}-({1})-{2}", table.Name, tableSubtype.SubtypeCode, tableSubtype.Description);
                        }
                    }

                    // The raw name goes through Utils.GetValidSheetName with the workbook, and
                    // CreateSheet gets only the adjusted name.
                    string sheetNameValid = Utils.GetValidSheetName(wb, sheetName);
                    ISheet sheet = wb.CreateSheet(sheetNameValid);

                    // It makes more sense to write the subtype properties as rows, since subtypes themselves are rows.
                    sheet.SetColumnWidth(0, 10240);
                    // Widths are in 1/256ths of a character, so 10240 gives both columns room for
                    // about 40 characters.
                    sheet.SetColumnWidth(1, 10240);

                    // Each field is paired with its properties for this subtype code, and fields
                    // with no matching entry drop out, so the sheet lists only the fields defined
                    // for this subtype.
                    var fieldsForSubtype = table.Fields.Select(w => new KeyValuePair<FieldRep, FieldSubtypeRep>(w, w.SubtypeProperties.FirstOrDefault(p => p.SubtypeCode == tableSubtype.SubtypeCode))).Where(w => w.Value != null);

                    var fieldsForSubtypeOrdered = fieldsForSubtype.OrderBy(w => w.Value.Index.Value);

                    int rowIndex = 0;

                    // Row 0 is the bold header of table name and subtype description. rowIndex is
                    // set to 2 and incremented before each field row, so the first field lands on
                    // row 3 and rows 1 and 2 stay empty.
                    IRow row = CreateRow(sheet, rowIndex, 2);
                    int colIndex = 0;
                    AddValue(row, table.Name, ref colIndex, headerStyle);
                    AddValue(row, tableSubtype.Description, ref colIndex, headerStyle);
                    rowIndex = 2;

                    foreach (var fieldProps in fieldsForSubtypeOrdered)
                    {
                        // Just ignore the objectid for now
                        if (fieldProps.Key.Type.Value == "Object ID")
                        {
                            continue;
                        }

                        // The objectId is just skipped.
                        colIndex = 0;
                        // Hidden fields get no row, and rowIndex only advances for visible ones,
                        // so the rows have no gaps.
                        if (fieldProps.Value.Visible.Value)
                        {
                            rowIndex++; 
                            row = CreateRow(sheet, rowIndex, 2);
                            // The shown default is resolved in order. The subtype field shows this
                            // subtype's description, and an empty default becomes the "<Null>"
                            // placeholder that the style checks below test. Otherwise, if the
                            // field's domain exists and holds a value equal to the default, its
                            // description replaces the code: default "1" with domain entry "1"
                            // described "Wood" shows "Wood".
                            string defaultValueCode = fieldProps.Value.DefaultValue.Value;
                            if (fieldProps.Key.Name.ToUpper() == table.SubtypeField.Value.ToUpper()) //This is the subtype field.
                                defaultValueCode = tableSubtype.Description.Value;
                            else if (String.IsNullOrEmpty(defaultValueCode))
                                defaultValueCode = "<Null>";
                            else
                            {
                                if (!string.IsNullOrEmpty(fieldProps.Value.Domain.Value)) //for coded domains
                                {
                                    DomainRep domainRep = db.Domains.FirstOrDefault(w => w.Name == fieldProps.Value.Domain.Value);
                                    if (domainRep != null)
                                    {
                                        DomainValueRep codedDomainValue = domainRep.Values.FirstOrDefault(w => w.Value == defaultValueCode);
                                        if(codedDomainValue != null) defaultValueCode = codedDomainValue.Description.Value;
                                    }
                                }
                            }

                            // The field name counts as required only when nulls are not allowed,
                            // the field is editable and there is no default to fall back on.
                            ICellStyle fieldCS = fieldNameNotRequired;
                            if (!fieldProps.Value.AllowNulls.Value && fieldProps.Value.Editable.Value &&
                                defaultValueCode == "<Null>") fieldCS = fieldNameRequired;
                            AddValue(row, fieldProps.Key.Alias, ref colIndex, fieldCS);

                            // Fill marks the kind of field: light grey for non-editable, white for
                            // editable and nullable, light yellow for editable and non-nullable.
                            // Within each pair the text is black when a default is shown and 80%
                            // grey for the "<Null>" placeholder.
                            ICellStyle valueCS = null;
                            if (!fieldProps.Value.Editable.Value)
                            {
                                if (defaultValueCode != "<Null>") valueCS = valueNotEditablePopulated;
                                else valueCS = valueNotEditableNotPopulated;
                            }
                            else
                            {
                                if (fieldProps.Value.AllowNulls.Value)
                                {
                                    if (defaultValueCode != "<Null>") valueCS = valueNotRequiredPopulated;
                                    else valueCS = valueNotRequiredNotPopulated;
                                }
                                else
                                {
                                    if (defaultValueCode != "<Null>") valueCS = valueRequiredPopulated;
                                    else valueCS = valueRequiredNotPopulated;
                                }
                            }
                            AddValue(row, defaultValueCode, ref colIndex, valueCS);
                            // After the two AddValue calls colIndex is 2, and AddComment attaches
                            // its comment to cell colIndex - 1, which is the value cell.
                            AddFieldComments(sheet, row, ref colIndex, db,fieldProps.Key, fieldProps.Value);
                        }
                    }
                }
            }

            SpreadsheetUtils.SaveWorkbook(wb, outputFile);
        }

        /// <summary>
        /// Builds an entry hint for editable fields only; non-editable fields get no comment. The
        /// domain is matched by name without regard to case. If the domain is named but not found,
        /// there is no hint; if it is found, every description is listed, e.g. "Pick
        /// from:\n\tWood\n\tSteel\n". Without a domain, the upper-cased field type picks Date
        /// Picker, Text Entry or Numeric Entry, and any other type gives no hint.
        /// </summary>
        private static void AddFieldComments(ISheet sheet, IRow row, ref int colIndex, DBRep db, FieldRep fieldRep, FieldSubtypeRep fieldSubtypeRep)
        {
            string commentVal = "";
            // The entries are upper case because they are compared with the upper-cased field
            // type.
            List<string> numericFieldTypes = new List<string>()
            {
                "DOUBLE", "LONG", "SHORT", "SINGLE", "LONG INTEGER", "SHORT INTEGER"
            };

            if (fieldSubtypeRep.Editable.Value)
            {
                if (!string.IsNullOrEmpty(fieldSubtypeRep.Domain.Value))
                {
                    DomainRep domainRep = db.Domains.FirstOrDefault(w => w.Name.ToUpper() == fieldSubtypeRep.Domain.Value.ToUpper());
                    if (domainRep!=null) //This would be a coded domain
                    {
                        commentVal = "Pick from:\n";
                        foreach (var codedDomain in domainRep.Values)
                        {
                            commentVal += "\t" + codedDomain.Description?.ToString() + "\n";
                        }
                    }
                }
                else
                {
                    if (fieldRep.Type.Value.ToUpper() == "DATE")
                    {
                        commentVal = "Date Picker";
                    }
                    else if (fieldRep.Type.Value.ToUpper() == "TEXT")
                    {
                        commentVal = "Text Entry";
                    }
                    else if(numericFieldTypes.Contains(fieldRep.Type.Value.ToUpper()))
                    {
                        commentVal = "Numeric Entry";
                    }
                    else
                    {
                        commentVal = "";
                    }
                }
            }

            // An empty hint adds no comment box to the cell.
            if (commentVal != "") AddComment(sheet, row, ref colIndex, commentVal);
        }

        /// <summary>
        /// Takes no column of its own: it uses the cell just left of colIndex, so the caller must
        /// already have advanced colIndex past the target cell, and colIndex is left unchanged.
        /// </summary>
        private static void AddComment(ISheet sheet, IRow row, ref int colIndex, string commentVal)
        {
            IDrawing drawing = sheet.CreateDrawingPatriarch();
            IComment comment = drawing.CreateCellComment(NPOIHelper.CreateAnchor(sheet.Workbook, 0, 0, 0, 0, 0, 0, 2, 10));
            comment.String = NPOIHelper.CreateTextString(sheet.Workbook, commentVal);
            // The author is set to an empty string, so the comment shows no author name.
            comment.Author = "";
            // Format and position the comment box
            NPOIHelper.FormatComment(sheet, comment);
            row.Cells[colIndex-1].CellComment = comment;
        }


        /// <summary>
        /// Writes into a cell that CreateRow already made, indexing row.Cells by position. This
        /// matches the column only because CreateRow builds cells 0..columns-1 in order, and it
        /// needs colIndex below that count. A null style keeps the cell's current style, and
        /// colIndex advances so that calls fill a row from left to right.
        /// </summary>
        private static void AddValue(IRow row, StringValue val, ref int colIndex, ICellStyle cellStyle)
        {
            row.Cells[colIndex].SetCellValue(val.Value);
            if (cellStyle != null) row.Cells[colIndex].CellStyle = cellStyle;
            colIndex++;
        }
     
        /// <summary>
        /// Same as the StringValue overload but takes plain text; used for aliases and resolved
        /// defaults.
        /// </summary>
        private static void AddValue(IRow row, string val, ref int colIndex, ICellStyle cellStyle)
        {
            row.Cells[colIndex].SetCellValue(val);
            if (cellStyle != null) row.Cells[colIndex].CellStyle = cellStyle;
            colIndex++;
        }

        /// <summary>
        /// Pre-creates cells 0..columns-1 so the AddValue overloads can index them directly;
        /// columns 0 gives an empty row that those overloads cannot write to.
        /// </summary>
        public static IRow CreateRow(ISheet sheet, int index, int columns)
        {
            IRow row = sheet.CreateRow(index);
            for (int i = 0; i < columns; i++)
            {
                row.CreateCell(i);
            }
            return row;
        }

            /// <summary>
            /// Addresses the cell by row and column and leaves any counter alone; the row must
            /// already exist, since GetRow does not create it.
            /// </summary>
            private static void AddValue(ISheet sheet, string val, int rowIndex, int colIndex, ICellStyle cellStyle)
        {
            IRow row = sheet.GetRow(rowIndex);
            row.Cells[colIndex].SetCellValue(val);
            if (cellStyle != null) row.Cells[colIndex].CellStyle = cellStyle;
        }

        /// <summary>
        /// Bold black text with no fill, used for the two header cells on row 0.
        /// </summary>
        private static ICellStyle HeaderStyle(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            // Set Text Style
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            textFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
            style.SetFont(textFont);
            return style;
        }

        /// <summary>
        /// Grey 25% solid fill with black text.
        /// </summary>
        private static ICellStyle FieldNameNotRequired(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, NPOIHelper.Grey25Percent);
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            style.SetFont(textFont);
            return style;
        }
        /// <summary>
        /// Built with the same fill and font as FieldNameNotRequired, so required and optional
        /// names look alike.
        /// </summary>
        private static ICellStyle FieldNameRequired(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, NPOIHelper.Grey25Percent);
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            style.SetFont(textFont);
            return style;
        }

       

        /// <summary>
        /// Light yellow fill marks a non-nullable editable value; black text means a default is
        /// shown.
        /// </summary>
        private static ICellStyle ValueRequiredPopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, NPOIHelper.LightYellow);
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            style.SetFont(textFont);
            return style;
        }

        /// <summary>
        /// White fill with 80% grey text, for an editable nullable field showing "&lt;Null&gt;".
        /// </summary>
        private static ICellStyle ValueNotRequiredNotPopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, Color.White);
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, NPOIHelper.Grey80Percent);
            style.SetFont(textFont);
            return style;
        }
        // This one is populated with a default and is editable
        private static ICellStyle ValueNotRequiredPopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, Color.White);

            // Set Text Style
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            style.SetFont(textFont);
            return style;
        }
        /// <summary>
        /// Light grey fill for a field that cannot be edited; the grey text marks the
        /// "&lt;Null&gt;" placeholder.
        /// </summary>
        private static ICellStyle ValueNotEditableNotPopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            NPOIHelper.SetLightGrey(wb, style);
            style.FillPattern = FillPattern.SolidForeground;
            // Set Text Style
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, NPOIHelper.Grey80Percent);
            style.SetFont(textFont);
            return style;
        }

        /// <summary>
        /// Same light grey fill as the unpopulated version, but with black text for a field that
        /// has a default.
        /// </summary>
        private static ICellStyle ValueNotEditablePopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            NPOIHelper.SetLightGrey(wb, style);
            style.FillPattern = FillPattern.SolidForeground;
            // Set Text Style
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, Color.Black);
            style.SetFont(textFont);
            return style;
        }

        /// <summary>
        /// Light yellow fill with grey text flags a required editable field that has no default.
        /// </summary>
        private static ICellStyle ValueRequiredNotPopulated(IWorkbook wb)
        {
            ICellStyle style = wb.CreateCellStyle();
            style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, style, NPOIHelper.LightYellow);
            IFont textFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, textFont, NPOIHelper.Grey80Percent);
            style.SetFont(textFont);
            return style;
        }

        

        /// <summary>
        /// Rows 0–4 are created first because the sheet-based AddValue indexes existing rows and
        /// cells; only row 0 is written, with the label in column 0 and the connection name in
        /// column 1.
        /// </summary>
        public static void ExportInfo(DBRep db, ISheet infoSheet)
        {
            int rows = 5;
            int cols = 2;
            for (int i = 0; i < rows; i++)
            {
                IRow currentRow = CreateRow(infoSheet, i, cols);

            }

            int rowIndex = 0;
            // Pass rowIndex (0) as the row and 0 or 1 as the column, which puts the label and
            // connection name side by side on row 0.
            AddValue(infoSheet, "Database Connection", rowIndex, 0, null);
            AddValue(infoSheet, db.ConnectionName, rowIndex, 1, null);
        }

      
    }
}
