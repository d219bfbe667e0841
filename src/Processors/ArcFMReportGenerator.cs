/*
 * Builds a spreadsheet that reports the ArcFM configuration held in a DBRep, with an "Info" sheet
 * and a "Properties" sheet. Process creates the workbook, fills the Info sheet and then the
 * Properties sheet, and saves the file last. ExportArcFMProperties works in two passes. First it
 * flattens every geodatabase table, subtype and field into OutputRecord items through the
 * GetOutputRecord overloads. Then it writes a header row and places each record's values by
 * finding the matching header text in row 0, so that header row has to exist before any data row
 * is written. The remaining private helpers build cell styles, fill cells and attach cell
 * comments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.WordProcessing;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.SS.UserModel.Charts;
using NPOI.XSSF.UserModel;
using SelviTix.Modeler.Core.Utilities;

namespace SelviTix.Modeler.Core.Processors
{
    /// <summary>
    /// All members are static and the class holds no state; each method works only on the workbook,
    /// sheet or row it is given.
    /// </summary>
    public class ArcFMReportGenerator
    {

        /// <summary>
        /// One row of the Properties sheet before it is written. Properties that a GetOutputRecord
        /// overload leaves unset stay null, and the column-name AddValue writes them as blank
        /// cells.
        /// </summary>
        private class OutputRecord
        {
            public string Owner { get; set; }
            public string Object { get; set; }
            public string FeatureDataset { get; set; }
            public string FieldName { get; set; }
            public string SubtypeCode { get; set; }
            public string ArcFMPropertyTab { get; set; }
            public string ArcFMProperty { get; set; }
            public string Value { get; set; }

        }

        /// <summary>
        /// Builds the "Field Display" row. It reports the table's primary display field under the
        /// given subtype label, and it leaves FieldName null.
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string subtypeLabel, string displayField)
        {
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                SubtypeCode = subtypeLabel,
                ArcFMPropertyTab = "Field Display",
                ArcFMProperty = "Primary Display Field",
                Value = displayField,
            };
            return oRec;
        }

        /// <summary>
        /// Builds one model-name category row. It walks each value of each domain it is given and
        /// keeps those values that also appear in modelNames, compared case-insensitively. Kept
        /// names appear in domain order and with the domain's spelling. For example, modelNames
        /// {"conductor"} against domain values "CONDUCTOR" and "FUSE" gives the Value "CONDUCTOR".
        /// A name listed in two matching domains is kept twice. The out list lets the caller
        /// collect which names were categorized.
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string fieldName, IEnumerable<string> modelNames, string modelNameCategory, IEnumerable<DomainRep> modelNameDomains, out List<string> modelNamesUsed) 
        {
            modelNamesUsed = new List<string>();
            foreach (var dom in modelNameDomains)
            {
                foreach (var val in dom.Values)
                {
                    if (modelNames.Contains(val.Value, StringComparer.OrdinalIgnoreCase))
                    {
                        modelNamesUsed.Add(val.Value);
                    }
                }
            }

            string modelNameValues = string.Join("\n", modelNamesUsed);

            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                ArcFMPropertyTab = string.IsNullOrEmpty(fieldName) ? "Model Names" : "Field Model Names",
                FieldName = fieldName,
                ArcFMProperty = modelNameCategory,
                Value = modelNameValues
            };
            return oRec;
        }

        /// <summary>
        /// Same row shape as the overload above, but with no domain filtering. Every name given is
        /// joined in its own order. The caller uses it for the "Unassociated" leftovers.
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string fieldName, IEnumerable<string> modelNames, string modelNameCategory)
        {
            string modelNameValues = string.Join("\n", modelNames);
    
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                ArcFMPropertyTab = string.IsNullOrEmpty(fieldName) ? "Model Names" : "Field Model Names",
                FieldName = fieldName,
                ArcFMProperty = modelNameCategory,
                Value = modelNameValues
            };
            return oRec;
        }


        /// <summary>
        /// Builds a "Field Info" row for one yes/no field setting. A true value is written as "Yes"
        /// and false as "No".
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string subtypeLabel, string fieldName, string propertyName, bool value)
        {
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                SubtypeCode = subtypeLabel,
                ArcFMPropertyTab = "Field Info",
                FieldName = fieldName,
                ArcFMProperty = propertyName,
                Value = value ? "Yes" : "No",
            };
            return oRec;
        }

        /// <summary>
        /// Builds a row that says whether the given rule is attached. The row reads "Checked" when
        /// any program in programs is a ValidationRule or FieldValidationRule with the same ClassID
        /// as rule. The rule's Name becomes the property label. A null or empty fieldName puts the
        /// row under "Object Info", otherwise under "Field Info".
        /// </summary>
        private static OutputRecord GetOutputRecordValidationRule(string tableName, string featureDataset, string subtypeLabel, string fieldName, ProgramRep rule, List<ProgramRep> programs)
        {
            bool ruleIncluded = programs.Any(w => (w.ProgramType == FMEventsRep.ProgramType.ValidationRule || w.ProgramType == FMEventsRep.ProgramType.FieldValidationRule) && w.ClassID == rule.ClassID);
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                SubtypeCode = subtypeLabel,
                ArcFMPropertyTab = String.IsNullOrEmpty(fieldName) ? "Object Info" : "Field Info",
                FieldName = fieldName,
                ArcFMProperty = rule.Name,
                Value = ruleIncluded ? "Checked" : "Unchecked",
            };
            return oRec;
        }

        /// <summary>
        /// Builds an "Object Info" row for one program type. Its Value is the newline-joined names
        /// of the matching programs, in list order. When none match, Value stays null and the cell
        /// comes out blank. The property label is the enum member's name from ToString.
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string subtypeLabel, List<ProgramRep> programs, FMEventsRep.ProgramType programType)
        {
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                SubtypeCode = subtypeLabel,
                ArcFMPropertyTab = "Object Info",
                ArcFMProperty = programType.ToString(),
            };
            var programsForGroup = programs.Where(w => w.ProgramType == programType);
            if (programsForGroup.Any())
            {
                string usedValues = string.Join("\n", programsForGroup.Select(w =>w.Name));
                oRec.Value = usedValues;
            }
            return oRec;
        }

        /// <summary>
        /// Field-level counterpart of the overload above. It records the field name, and it chooses
        /// the tab from whether fieldName is empty.
        /// </summary>
        private static OutputRecord GetOutputRecord(string tableName, string featureDataset, string subtypeLabel, string fieldName, List<ProgramRep> programs, FMEventsRep.ProgramType programType)
        {
            OutputRecord oRec = new OutputRecord()
            {
                Owner = "",
                Object = tableName,
                FeatureDataset = featureDataset,
                SubtypeCode = subtypeLabel,
                FieldName = fieldName,
                ArcFMPropertyTab = String.IsNullOrEmpty(fieldName) ? "Object Info" : "Field Info",
                ArcFMProperty = programType.ToString(),
            };
            var programsForGroup = programs.Where(w => w.ProgramType == programType);
            if (programsForGroup.Any())
            {
                string usedValues = string.Join("\n", programsForGroup.Select(w => w.Name));
                oRec.Value = usedValues;
            }
            return oRec;
        }


        /// <summary>
        /// The order is fixed: the Info sheet, then the Properties sheet, then the save. Problems
        /// found while building Properties, such as a missing model-name domain, are reported
        /// through logger rather than thrown, so the file is still produced.
        /// </summary>
        public static void Process(DBRep db, string outputFile, ILogger logger, bool deltasOnly = false)
        {
            IWorkbook wb = NPOIHelper.CreateWorkbook(outputFile);
            NPOIHelper.SetAuthor(wb);
           

            var infoSheet = wb.CreateSheet("Info");
            ExportInfo(db, infoSheet);

            var propertiesSheet = wb.CreateSheet("Properties");
            ExportArcFMProperties(db, propertiesSheet, logger);


            ICellStyle fieldNameRequired = FieldNameRequired(wb);
            ICellStyle fieldNameNotRequired = FieldNameNotRequired(wb);
            ICellStyle valueRequired = ValueRequiredPopulated(wb);
            ICellStyle valueRequiredNotPopulated = ValueRequiredNotPopulated(wb);
            ICellStyle valueNotRequired = ValueNotRequiredPopulated(wb);
            ICellStyle valueNotRequiredNotPopulated = ValueNotRequiredNotPopulated(wb);
            ICellStyle valueNotEditable = ValueNotEditablePopulated(wb);
            ICellStyle valueNotEditableNotPopulated = ValueNotEditableNotPopulated(wb);

            ICellStyle headerStyle = HeaderStyle(wb);

            // Nothing reaches disk until this call, after both sheets have been filled.
            SpreadsheetUtils.SaveWorkbook(wb, outputFile);
        }


        /// <summary>
        /// Builds hint text for a field cell, and only when the field is editable for this subtype.
        /// A named domain takes precedence over the field type. The domain is matched
        /// case-insensitively by upper-casing both names. The hint lists each domain value's
        /// description on its own tab-indented line under "Pick from:". If a domain is named but
        /// not found, the type branches are skipped and no comment is added.
        /// </summary>
        private static void AddFieldComments(ISheet sheet, IRow row, ref int colIndex, DBRep db, FieldRep fieldRep, FieldSubtypeRep fieldSubtypeRep)
        {
            string commentVal = "";
            // Type names are held upper-case because they are compared against the upper-cased
            // field type.
            List<string> numericTypes = new List<string>("DOUBLE,LONG,SHORT,SINGLE,LONG INTEGER,SHORT INTEGER".Split(',').ToList());
            if (fieldSubtypeRep.Editable.Value)
            {
                if (!String.IsNullOrEmpty(fieldSubtypeRep.Domain.Value))
                {
                    var dom = db.Domains.FirstOrDefault(w => w.Name.ToUpper() == fieldSubtypeRep.Domain.Value.ToUpper());
                    if (dom != null)
                    {
                        commentVal = "Pick from:\n";
                        foreach (var val in dom.Values)
                        {
                            commentVal = commentVal + "\t" + val.Description + "\n";
                        }
                    }
                }
                else if (fieldRep.Type.Value.ToUpper() == "DATE")
                {
                    commentVal = "Date Picker";
                }
                else if (fieldRep.Type.Value.ToUpper() == "TEXT")
                {
                    commentVal = "Text Entry";
                }
                else if (numericTypes.Contains(fieldRep.Type.Value.ToUpper()))
                {
                    commentVal = "Numeric Entry";
                }
                else
                {
                    commentVal = "";
                }



            }
            // An empty hint means the cell gets no comment at all.
            if (commentVal != "")
                AddComment(sheet, row, ref colIndex, commentVal);

        }

        /// <summary>
        /// Attaches the comment to the cell at colIndex - 1. That is the cell just written by the
        /// ref-based AddValue, which has already advanced the index. colIndex itself is left
        /// unchanged here.
        /// </summary>
        private static void AddComment(ISheet sheet, IRow row, ref int colIndex, string commentVal)
        {
            IDrawing cmt = sheet.CreateDrawingPatriarch();
            IComment comment = cmt.CreateCellComment(NPOIHelper.CreateAnchor(sheet.Workbook, 0, 0, 0, 0, 0, 0, 2, 10)); // change 2nd 10 for more rows.
            comment.String = NPOIHelper.CreateTextString(sheet.Workbook, commentVal);
            comment.Author = "";
            NPOIHelper.FormatComment(sheet, comment);
            row.Cells[colIndex - 1].CellComment = comment;
        }



        /// <summary>
        /// Writes the StringValue's Value into the cell at colIndex and applies the style when one
        /// is given. It then advances colIndex, so repeated calls fill consecutive columns. The row
        /// must already hold cells up to that index, which CreateRow guarantees.
        /// </summary>
        private static void AddValue(IRow row, StringValue val, ref int colIndex, ICellStyle cellStyle)
        {
            row.Cells[colIndex].SetCellValue(val.Value);
            if (cellStyle != null)
                row.Cells[colIndex].CellStyle = cellStyle;
            colIndex++;
        }

        /// <summary>
        /// Plain-string form of the ref-based writer. The header row of the Properties sheet uses
        /// it.
        /// </summary>
        private static void AddValue(IRow row, string val, ref int colIndex, ICellStyle cellStyle)
        {
            row.Cells[colIndex].SetCellValue(val);
            if (cellStyle != null)
                row.Cells[colIndex].CellStyle = cellStyle;
            colIndex++;
        }

      

        /// <summary>
        /// Creates every cell from 0 to columns - 1 up front, so the index-based writers can reach
        /// any column through row.Cells. For example, columns = 2 gives cells 0 and 1.
        /// </summary>
        public static IRow CreateRow(ISheet sheet, int index, int columns)
        {
            IRow row = sheet.CreateRow(index);
            for (var i = 0; i < columns; i++)
            {
                row.CreateCell(i);
            }

            return row;
        }

        /// <summary>
        /// Addresses a cell by row and column index without moving any counter. The row must
        /// already exist on the sheet, because GetRow is not asked to create it.
        /// </summary>
        private static void AddValue(ISheet sheet, string val, int rowIndex, int colIndex, ICellStyle cellStyle)
        {
            IRow row = sheet.GetRow(rowIndex);
            row.Cells[colIndex].SetCellValue(val);
            if (cellStyle != null)
                row.Cells[colIndex].CellStyle = cellStyle;


        }

        /// <summary>
        /// Bold black text with no fill, for header cells.
        /// </summary>
        private static ICellStyle HeaderStyle(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyleFont.Boldweight = (short)FontBoldWeight.Bold;
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// In the value styles below, the fill shows the kind of cell: light yellow, white, or
        /// light grey. The font shows whether a value is present: black when populated, 80 percent
        /// grey when not. This field-name style uses a 25 percent grey fill with black text.
        /// </summary>
        private static ICellStyle FieldNameNotRequired(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, NPOIHelper.Grey25Percent);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyle.SetFont(cellStyleFont);

            return cellStyle;
        }

        /// <summary>
        /// Same fill and font as FieldNameNotRequired: 25 percent grey background with black text.
        /// </summary>
        private static ICellStyle FieldNameRequired(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, NPOIHelper.Grey25Percent);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// Light yellow fill with black text.
        /// </summary>
        private static ICellStyle ValueRequiredPopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, NPOIHelper.LightYellow);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// White fill with 80 percent grey text.
        /// </summary>
        private static ICellStyle ValueNotRequiredNotPopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, System.Drawing.Color.White);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, NPOIHelper.Grey80Percent);
            cellStyle.SetFont(cellStyleFont);

            return cellStyle;
        }

        /// <summary>
        /// White fill with black text.
        /// </summary>
        private static ICellStyle ValueNotRequiredPopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, System.Drawing.Color.White);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// Light grey fill from NPOIHelper.SetLightGrey, with 80 percent grey text.
        /// </summary>
        private static ICellStyle ValueNotEditableNotPopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            NPOIHelper.SetLightGrey(wb, cellStyle);
            cellStyle.FillPattern = FillPattern.SolidForeground;
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, NPOIHelper.Grey80Percent);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// Light grey fill with black text.
        /// </summary>
        private static ICellStyle ValueNotEditablePopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            NPOIHelper.SetLightGrey(wb, cellStyle);

            cellStyle.FillPattern = FillPattern.SolidForeground;
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, System.Drawing.Color.Black);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }


        /// <summary>
        /// Light yellow fill with 80 percent grey text.
        /// </summary>
        private static ICellStyle ValueRequiredNotPopulated(IWorkbook wb)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            cellStyle.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, cellStyle, NPOIHelper.LightYellow);
            IFont cellStyleFont = wb.CreateFont();
            NPOIHelper.SetFontColor(wb, cellStyleFont, NPOIHelper.Grey80Percent);
            cellStyle.SetFont(cellStyleFont);
            return cellStyle;
        }

        /// <summary>
        /// Two passes: first every record is gathered into outputRecords, then the records are
        /// written. Tables are sorted by name, and tables whose IsGeodatabase is false are skipped.
        /// Subtypes are sorted by code, so code -1 comes before any non-negative code.
        /// </summary>
        public static void ExportArcFMProperties(DBRep db, ISheet propertiesSheet, ILogger logger)
        {
            // These fixed names are matched case-insensitively against db.Domains. Each value in
            // them names a category domain that lists model names.
            string domainForFieldModelNames = "Field Model Name Domain";
            string domainForClassModelNames = "Object Class Model Name Domain";

            // If this domain is missing, only the error is logged. Class model names then skip
            // categorization and all land in the "Unassociated" row.
            DomainRep classModelNameDomains = db.Domains.FirstOrDefault(w => w.Name.ToUpper() == domainForClassModelNames.ToUpper());
            if (classModelNameDomains == null)
            {
                logger.AddError("Missing domain " + domainForClassModelNames + ", therefore not able to categorize class model names", null);
            }

            DomainRep fieldClassModelNameDomains = db.Domains.FirstOrDefault(w => w.Name.ToUpper() == domainForFieldModelNames.ToUpper());
            if (fieldClassModelNameDomains == null)
            {
                logger.AddError("Missing domain " + domainForFieldModelNames + ", therefore not able to categorize field model names", null);
            }

            // Collects every validation rule program on every table subtype, so each distinct
            // ClassID gets its own Checked/Unchecked row on every subtype. These are deferred LINQ
            // queries and are walked again on each use.
            var validationRules = db.Tables.SelectMany(w => w.Subtypes.SelectMany(x => x.Events.Programs)).Where(w => w.ProgramType == FMEventsRep.ProgramType.ValidationRule || w.ProgramType == FMEventsRep.ProgramType.FieldValidationRule);
            // Each distinct ClassID yields one row per subtype, and its Name comes from the first
            // program found with that ClassID.
            var validationRuleIDs = validationRules.Select(w => w.ClassID).Distinct();


            // Field-level rules are gathered from every field's subtype settings in every table.
            // Every field on every subtype then gets a Checked or Unchecked row for each distinct
            // rule found.
            var fieldValidationRules = db.Tables.SelectMany(w => w.Fields.SelectMany(x => x.SubtypeProperties.SelectMany(y => y.Events.Programs))).Where(w => w.ProgramType == FMEventsRep.ProgramType.ValidationRule || w.ProgramType == FMEventsRep.ProgramType.FieldValidationRule);
            var fieldValidationRuleIDs = fieldValidationRules.Select(w => w.ClassID).Distinct();

            List<OutputRecord> outputRecords = new List<OutputRecord>();
            foreach (TableRep tableItem in db.Tables.OrderBy(w => w.Name))
            {
                if (!tableItem.IsGeodatabase.Value)
                    continue;


                foreach (TableSubtypeRep tableSubtype in tableItem.Subtypes.OrderBy(w => w.SubtypeCode))
                {
                    // Subtype code -1 stands for the table itself and is labelled "Default"; any
                    // other code uses the subtype's description.
                    string subtypeLabel = "Default";
                    if (tableSubtype.SubtypeCode != -1)
                    {
                        subtypeLabel = tableSubtype.Description.Value;
                    }
                    var programOrders = Enum.GetValues(typeof(FMEventsRep.ProgramType)).Cast<FMEventsRep.ProgramType>();

                    // These rows appear in the sheet in this order for every subtype: display
                    // field, then one row for each listed program type.
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableItem.FMDisplayField.Value));                    
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.EditTask));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.FeatureCreate));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.FeatureUpdate));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.FeatureDelete));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.MobileFeatureCreate));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.MobileFeatureUpdate));
                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, tableSubtype.Events.Programs, FMEventsRep.ProgramType.MobileFeatureDelete));

                    
                    // Example: rules A and B exist somewhere in the database, and this subtype
                    // carries only A. The subtype then gets "A Checked" and "B Unchecked".
                    foreach (string validationRuleUsed in validationRuleIDs)
                    {
                        var rule = validationRules.First(w => w.ClassID == validationRuleUsed);
                        outputRecords.Add(GetOutputRecordValidationRule(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, null, rule, tableSubtype.Events.Programs));

                    }


                    // Model-name rows are tied to the -1 subtype, so a table is reported once
                    // rather than per subtype. A table with no -1 subtype gets no model-name rows.
                    if (tableSubtype.SubtypeCode == -1)
                    {
                        var modelNamesUsed = tableItem.ModelNames.Select(w => w.Name);
                        List<string> usedModelNamesInDomain = new List<string>();
                        if (classModelNameDomains != null)
                        {
                            // Each value of the class model-name domain is a category.
                            // db.Domains.Where picks the domain whose name equals that category,
                            // ignoring case, and its values are the model names it admits.
                            foreach (var modelNameCategory in classModelNameDomains.Values)
                            {
                                outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, null, modelNamesUsed, modelNameCategory.Value, db.Domains.Where(w => w.Name.ToUpper() == modelNameCategory.Value.ToUpper()), out var modelNamesUsedInDomain));
                                usedModelNamesInDomain.AddRange(modelNamesUsedInDomain);
                            }
                        }


                        // The names left over are those in no category, compared ignoring case,
                        // and Except also drops duplicates. Example: the table has {"A", "b", "C"}
                        // and the categories cover {"A", "B"}, which leaves {"C"}.
                        var modelNamesUsedNotInDomain = modelNamesUsed.Except(usedModelNamesInDomain, StringComparer.OrdinalIgnoreCase);
                        if (modelNamesUsedNotInDomain.Any())
                        {
                            outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, null, modelNamesUsedNotInDomain, "Unassociated"));
                        }
                    }

                    // Fields keep their stored order rather than being sorted.
                    foreach (FieldRep fieldItem in tableItem.Fields)
                    {
                        // Picks the field's settings for the current table subtype by matching
                        // subtype codes.
                        FieldSubtypeRep fieldSubtype = fieldItem.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == tableSubtype.SubtypeCode);
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, "Visible", fieldSubtype.Visible.Value));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, "Editable", fieldSubtype.Editable.Value));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, "Allow NULL Values", fieldSubtype.AllowNulls.Value));
                        // AllowMassUpdate is nullable here. A missing value is treated as false
                        // and written as "No".
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, "Allow Mass Attribute Update", fieldSubtype.AllowMassUpdate.Value.GetValueOrDefault()));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, "Reset After Create", fieldSubtype.ClearOnCreate.Value));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, fieldSubtype.Events.Programs, FMEventsRep.ProgramType.FeatureCreate));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, fieldSubtype.Events.Programs, FMEventsRep.ProgramType.FeatureUpdate));
                        outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, fieldSubtype.Events.Programs, FMEventsRep.ProgramType.CustomFieldEditor));

                            foreach (string validationRuleUsed in fieldValidationRuleIDs)
                        {
                            var rule = fieldValidationRules.First(w => w.ClassID == validationRuleUsed);
                            outputRecords.Add(GetOutputRecordValidationRule(tableItem.Name, tableItem.FeatureDataset.Value, subtypeLabel, fieldItem.Name, rule, fieldSubtype.Events.Programs));

                        }

                        // As at table level, field model names are reported only on the -1
                        // subtype. Categories come from the field model-name domain.
                        if (fieldSubtype.SubtypeCode == -1)
                        {
                            var modelNamesUsed = fieldItem.ModelNames.Select(w => w.Name);
                            List<string> usedModelNamesInDomain = new List<string>();
                            if (fieldClassModelNameDomains != null)
                            {
                                foreach (var modelNameCategory in fieldClassModelNameDomains.Values)
                                {
                                    outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, fieldItem.Name, modelNamesUsed, modelNameCategory.Value, db.Domains.Where(w => w.Name.ToUpper() == modelNameCategory.Value.ToUpper()), out var modelNamesUsedInDomain));
                                    usedModelNamesInDomain.AddRange(modelNamesUsedInDomain);
                                }
                            }


                            var modelNamesUsedNotInDomain = modelNamesUsed.Except(usedModelNamesInDomain, StringComparer.OrdinalIgnoreCase);
                            if (modelNamesUsedNotInDomain.Any())
                            {
                                outputRecords.Add(GetOutputRecord(tableItem.Name, tableItem.FeatureDataset.Value, fieldItem.Name, modelNamesUsedNotInDomain, "Unassociated"));
                            }
                        }
                    }
                }
            }

            // rows tracks the sheet index of the last written data row; the header sits at index
            // 0.
            int rows = 0;
            string[] headers ="Object,Feature Dataset,Field Name,Subtype Code,ArcFM Property Tab,ArcFM Property,Value".Split(',');
            int columns = headers.Count();
            IRow row = Utils.CreateRow(propertiesSheet, 0, columns);
            int colIndex = 0;
            // The header cells fill columns 0 to 6 from left to right. Their text must match the
            // column names passed to AddValue below, because those calls find their column by
            // reading this row.
            foreach (string header in headers)
            {
                AddValue(row, header, ref colIndex, null);
            }


            colIndex = 0;
            foreach (OutputRecord outputRecord in outputRecords)
            {                
                rows++;
                row = Utils.CreateRow(propertiesSheet, rows, columns);
          
                // Each call scans the header row for its column name and throws if the name is not
                // found. Renaming a header therefore means changing both the header list and these
                // calls.
                AddValue(row, outputRecord.Object, "Object");
                AddValue(row, outputRecord.FeatureDataset, "Feature Dataset");
                AddValue(row, outputRecord.FieldName, "Field Name");
                AddValue(row, outputRecord.SubtypeCode, "Subtype Code");
                AddValue(row, outputRecord.ArcFMPropertyTab, "ArcFM Property Tab");
                AddValue(row, outputRecord.ArcFMProperty, "ArcFM Property");
                AddValue(row, outputRecord.Value, "Value");
            }
            // Bolding, filtering and autosizing run only after every row exists, so the column
            // widths reflect all the data.
            Utils.MakeHeaderBold(propertiesSheet);
            Utils.SetAutoFilter(propertiesSheet);
            Utils.AutosizeColumns(propertiesSheet);
        }

        /// <summary>
        /// Scans row 0 for a cell whose text exactly equals columnName, case included, and returns
        /// the first match's index. It returns -1 when nothing matches. LastCellNum is one past the
        /// last cell index, so the loop covers every cell. Example: with the Properties headers,
        /// "Field Name" gives 2.
        /// </summary>
        public static int GetCellColumn(ISheet sheet, string columnName)
        {
            IRow row = sheet.GetRow(0);
            for (int i = 0; i < row.LastCellNum; i++)
            {
                if (row.GetCell(i) != null)
                {
                    if (row.GetCell(i).StringCellValue.ToString() == columnName.ToString())
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes one value into the column named by header text. Null or empty text becomes a
        /// blank cell, an int stays numeric, and anything else is written through ToString. The
        /// touched cell is returned.
        /// </summary>
        private static ICell AddValue(IRow row, object val, string columnName)
        {

            int index = GetCellColumn(row.Sheet, columnName);
            if (index < 0)
                throw new Exception("Invalid Column Name: " + columnName);
            // A cell missing at that index is created blank instead of returning null.
            ICell cell = row.GetCell(index, MissingCellPolicy.CREATE_NULL_AS_BLANK);
            if (val == null || val.ToString() == "")
            {
                cell.SetCellType(CellType.Blank);
            }
            else if (val is int)
            {
                cell.SetCellValue((int)val);
            }
            else
                cell.SetCellValue(val.ToString());

            return cell;
        }

        /// <summary>
        /// Creates five rows of two cells each up front. Only row 0 is filled: the "Database
        /// Connection" label in column 0 and the connection name in column 1.
        /// </summary>
        public static void ExportInfo(DBRep db, ISheet infoSheet)
        {

            int rows = 5;
            int columns = 2;
            for (var i = 0; i < rows; i++)
            {
                IRow row = CreateRow(infoSheet, i, columns);
            }
            int rowIndex = 0;
            AddValue(infoSheet, "Database Connection", rowIndex, 0, null);
            AddValue(infoSheet, db.ConnectionName, rowIndex, 1, null);
        }

    }


}
