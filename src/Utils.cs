/*
 * Exports a geodatabase schema model (a DBRep of tables, fields, subtypes, domains, annotation,
 * indexes, relationships and network rules) into NPOI workbook sheets, and reads such sheets back.
 * Each Export routine walks one part of the model, writes one row per item under a header row, and
 * shades rows green for new items and red for deleted ones; a changed single value gets an amber
 * fill and often a "Previously:" cell comment. Named cell writes and reads find their column by
 * matching header text in row 0 through GetCellColumn, so a sheet needs its header row, as
 * CreateSheet writes it, before rows or validation are added. The GetCell readers turn cells back
 * into strings, booleans and numbers and can fall back to older column names, and
 * ReadAbstractFields maps the shared metadata columns onto a rep. Smaller helpers parse qualified
 * ArcGIS table names, build unique sheet names and format precision/scale text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.SSSchema;
using SelviTix.Modeler.Core.Representations;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using SelviTix.Modeler.Core.Framework;
using System.Linq.Expressions;
using NPOI.HSSF.UserModel;
using System.IO;
using SelviTix.Modeler.Core.Mappings;

namespace SelviTix.Modeler.Core
{
    /// <summary>
    /// Stateless static helpers; nothing is cached between calls, so each export creates its own
    /// cell styles and looks up header columns again for every value it writes.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Returns only the table part of the dataset's qualified name and discards the owner that
        /// the three-argument overload reports.
        /// </summary>
        public static string UnqualifyName(IDataset dataset)
        {
            string owner;
            return UnqualifyName(dataset, out owner);
        }
        /// <summary>
        /// Splits a name that may be qualified with catalog and schema, using the workspace's own
        /// SQL syntax rules, and keeps the table part; the workspace is expected to implement
        /// ISQLSyntax.
        /// </summary>
        public static string UnqualifyName(IWorkspace ws, string name)
        {
            ISQLSyntax sql = ws as ISQLSyntax;
            string cat, sch, table;
            sql.ParseTableName(name, out cat, out sch, out table);
            return table;
        }
        /// <summary>
        /// The workspace path stands in as the workspace's name, so two connections with the same
        /// path get the same name.
        /// </summary>
        public static string GetWorkspaceName(IWorkspace ws)
        {
            return ws.PathName;
        }

        /// <summary>
        /// Returns a sheet name that is legal and not yet used in the workbook. Example: for
        /// "Poles" when "POLES" and "Poles_1" exist, "Poles" clashes (the match ignores case),
        /// "Poles_1" clashes, and "Poles_2" is returned.
        /// </summary>
        public static string GetValidSheetName(IWorkbook workbook, string sheetName)
        {
            // Truncate to first 31 characters if needed
            string validSheetName = sheetName;
            // Excel caps sheet names at 31 characters, so longer names are cut before any suffix
            // is added.
            if (validSheetName.Length > 31)
                validSheetName = validSheetName.Substring(0, 31);

            // Remove invalid chars by replacing them with underscores
            validSheetName = RemoveInvalidChars(validSheetName);

            // Loop through existing sheets within the workbook
            List<string> existingSheet = new List<string>();
            // The existing names are read once; the loop below only builds candidates and never
            // adds sheets, so this list stays valid while it runs.
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                existingSheet.Add(workbook.GetSheetName(i));
            }

            // baseName keeps the cleaned name without a suffix, so every retry rebuilds from it
            // rather than stacking suffixes such as "_1_2".
            int count = 0;
            string baseName = validSheetName;
            while (true)
            {
                // If a sheet with same name already exists, need to rename it

                if (!existingSheet.Contains(validSheetName, StringComparer.OrdinalIgnoreCase))
                {
                    return validSheetName;
                }

                count++;
                // Shortens the base so that the underscore and the counter still fit in 31
                // characters. Example: a 31-character base with count 1 keeps 29 characters plus
                // "_1", which makes 31; with count 12 it keeps 28 plus "_12", also 31.
                validSheetName = baseName.Substring(0, Math.Min(baseName.Length, 30 - count.ToString().Length)) + "_" + count.ToString();
            }
        }

        /// <summary>
        /// Only these six characters are replaced with underscores; everything else, including
        /// spaces, passes through unchanged.
        /// </summary>
        private static string RemoveInvalidChars(string input)
        {
            char[] invalidChars = new char[] { '[', ']', '*', '/', '\\', '?' };

            foreach (char c in invalidChars)
            {
                input = input.Replace(c, '_');
            }

            return input;
        }

        /// <summary>
        /// Same parse as the workspace overload, but it takes the name and workspace from the
        /// dataset and also hands back the schema part as the owner; that value is whatever
        /// ParseTableName yields when the name has no schema.
        /// </summary>
        public static string UnqualifyName(IDataset dataset, out string owner)
        {

            IWorkspace ws = dataset.Workspace;
            ISQLSyntax sql = ws as ISQLSyntax;
            string cat, sch, table;
            sql.ParseTableName(dataset.Name, out cat, out sch, out table);
            owner = sch;
            return table;


        }


        /// <summary>
        /// Writes one row per program attached to a field for a subtype, covering every subtype of
        /// every table, including the default subtype -1. The optional export flags only filter
        /// rows here: deltasOnly keeps only programs that report changes, and supportsArcFM is not
        /// read.
        /// </summary>
        public static void ExportFieldPrograms(DBRep db, GDMEnvironment env, GDMProject project, ISheet fieldProgramsSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(fieldProgramsSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(fieldProgramsSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(fieldProgramsSheet.Workbook);

            int rowNumber = 0;
            // The column count comes from the header row, so each data row gets one pre-created
            // cell per header and StyleRow can colour every cell by position.
            int cols = GetColumnCount(fieldProgramsSheet);
            IRow row = null;
            var programType = new FieldProgramTypeMap();

            // Nested ordering by table name, then subtype code, then field name fixes the row
            // order in the sheet; for a given table and subtype, the programs appear in stored
            // order.
            foreach (TableRep tableRep in db.Tables.OrderBy(w => w.Name))
            {
                foreach (TableSubtypeRep subtype in tableRep.Subtypes.OrderBy(w => w.SubtypeCode))
                {
                    foreach (FieldRep fieldRep in tableRep.Fields.OrderBy(w => w.Name))
                    {
                        FieldSubtypeRep fsr =
                            fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == subtype.SubtypeCode);
                        // A field with no properties for this subtype is skipped when the field is
                        // deleted; the lookup result is used directly after this line.
                        if (fsr == null && fieldRep.IsDeletedAnyWay) continue;

                        foreach (var program in fsr.Events.Programs)
                        {
                            if (deltasOnly && !program.HasChanges())
                                continue;

                            // The counter is raised before the row is created, so the first data
                            // row is index 1 and the header in row 0 is left alone.
                            rowNumber++;
                            row = Utils.CreateRow(fieldProgramsSheet, rowNumber, cols);

                            // The feature dataset goes through the schema-gated overload, which
                            // writes it only when SSFieldPrograms shows that column for the
                            // current export type, so a sheet without the column does not make the
                            // lookup throw.
                            AddValue<SSFieldPrograms>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                            AddValue(row, tableRep.Name, "Table Name");
                            AddValue(row, subtype.SubtypeCode == -1 ? "Default" : subtype.SubtypeCode.ToString(), "Subtype Code");
                            AddValue(row, fieldRep.Name, "FieldName");
                            AddValue(row, programType.ValueToString(program.ProgramType), "Program Type");
                            AddValue(row, program.Name, "Program Name");
                            AddValue(row, "", "Version Changed");
                            AddValue(row, "", "Reason for Change");

                            // Programs carry their own new/deleted flags; the overload without
                            // parent flags colours the row from those flags alone.
                            StyleRow(row, program, cellStyleGreen, cellStyleRed,
                                cellStyleAmber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists each distinct error string once, in the single first column, with rows written
        /// from index 0 upward. Only the errors collection is read; the style variables and the
        /// flags play no part in the output.
        /// </summary>
        public static void ExportErrors(DBRep db, GDMEnvironment env, GDMProject project, ISheet errorSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(errorSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(errorSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(errorSheet.Workbook);

            int rowNumber = 0;
            int cols = 1;
            int colIndex = 0;

            // Distinct removes repeated messages using default string equality, so messages that
            // differ only in case or spacing each get a row.
            foreach (var err in db.Errors.Distinct())
            {
                IRow row = Utils.CreateRow(errorSheet, rowNumber, cols);
                colIndex = 0;
                AddValue(row, err, ref colIndex);

                rowNumber++;
            }
        }

        /// <summary>
        /// Writes one row per program attached to each table subtype, with tables ordered by name
        /// and subtypes by code. The default subtype -1 is written as "Default".
        /// </summary>
        public static void ExportTablePrograms(DBRep db, GDMEnvironment env, GDMProject project, ISheet tableProgramsSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(tableProgramsSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(tableProgramsSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(tableProgramsSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(tableProgramsSheet);
            IRow row = null;

            foreach (TableRep tableRep in db.Tables.OrderBy(w => w.Name))
            {
                foreach (TableSubtypeRep subtype in tableRep.Subtypes.OrderBy(w => w.SubtypeCode))
                {
                    // The map turns the stored program type value into the text shown in the
                    // sheet; it is rebuilt for each subtype but holds no per-subtype data.
                    var programType = new TableProgramTypeMap();

                    foreach (var program in subtype.Events.Programs)
                    {
                        if (deltasOnly && !program.HasChanges())
                            continue;

                        rowNumber++;
                        row = Utils.CreateRow(tableProgramsSheet, rowNumber, cols);

                        AddValue<SSTablePrograms>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                        AddValue(row, tableRep.Name, "Table Name");
                        AddValue(row, subtype.SubtypeCode == -1 ? "Default" : subtype.SubtypeCode.ToString(), "Subtype Code");
                        AddValue(row, programType.ValueToString(program.ProgramType), "Program Type");
                        AddValue(row, program.Name, "Program Name");
                        AddValue(row, "", "Version Changed");
                        AddValue(row, "", "Reason for Change");

                        StyleRow(row, program, cellStyleGreen, cellStyleRed, cellStyleAmber);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per real subtype of each table, with its description, deletion mark and
        /// metadata, and skips subtypes without changes when deltasOnly is set.
        /// </summary>
        public static void ExportTableSubtypes(DBRep db, GDMEnvironment env, GDMProject project, ISheet tableSubtypesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(tableSubtypesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(tableSubtypesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(tableSubtypesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(tableSubtypesSheet);
            IRow row = null;

            foreach (TableRep tableRep in db.Tables.OrderBy(w => w.Name))
            {
                foreach (TableSubtypeRep subtype in tableRep.Subtypes.Where(w => w.SubtypeCode != -1).OrderBy(w => w.SubtypeCode)) // For tables we don't report on Default
                {
                    if (deltasOnly && !subtype.HasChanges())
                        continue;

                    rowNumber++;
                    row = Utils.CreateRow(tableSubtypesSheet, rowNumber, cols);

                    AddValue<SSTableSubtypes>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                    AddValue(row, tableRep.Name, "Table Name");
                    AddValue(row, subtype.SubtypeCode.ToString(), "Subtype Code");
                    // Passing the amber style lets a changed description be filled amber and
                    // annotated with its old value, while the key columns before it are written
                    // plain.
                    AddValue(row, subtype.Description, "Description", cellStyleAmber);
                    AddDeletionValue(row, subtype);
                    AddMetatdata(row, subtype);

                    StyleRow(row, subtype, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }

        /// <summary>
        /// Writes one row for each model name on each field. Tables are sorted by owner, then
        /// feature dataset, then name, and fields within a table by name.
        /// </summary>
        public static void ExportFieldModelNames(DBRep db, GDMEnvironment env, GDMProject project, ISheet fieldModelNamesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(fieldModelNamesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(fieldModelNamesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(fieldModelNamesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(fieldModelNamesSheet);
            IRow row = null;

            // FeatureDataset.Value is used as a sort key, so every table is expected to carry a
            // feature dataset value object, even when the text inside it is empty.
            foreach (TableRep tableRep in db.Tables.OrderBy(w=>w.Owner).ThenBy(w=>w.FeatureDataset.Value).ThenBy(w=>w.Name))
            {
                foreach (FieldRep field in tableRep.Fields.OrderBy(w=>w.Name))
                {
                    foreach (var mn in field.ModelNames)
                    {
                        if (deltasOnly && !mn.HasChanges())
                            continue;

                        rowNumber++;
                        row = Utils.CreateRow(fieldModelNamesSheet, rowNumber, cols);

                        AddValue<SSFieldModelNames>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                        AddValue(row, tableRep.Name, "Table Name");
                        AddValue(row, field.Name, "Field Name");
                        AddValue(row, mn.Name, "Model Name");
                        AddValue(row, "", "Version Changed");
                        AddValue(row, "", "Reason for Change");

                        StyleRow(row, mn, cellStyleGreen, cellStyleRed, cellStyleAmber);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per model name on each table, with tables ordered by name and model names
        /// kept in stored order.
        /// </summary>
        public static void ExportModelNames(DBRep db, GDMEnvironment env, GDMProject project, ISheet tableModelNamesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(tableModelNamesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(tableModelNamesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(tableModelNamesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(tableModelNamesSheet);
            IRow row = null;

            foreach (TableRep tableRep in db.Tables.OrderBy(w=>w.Name))
            {
                foreach (var modelRep in tableRep.ModelNames)
                {
                    if (deltasOnly && !modelRep.HasChanges())
                        continue;

                    rowNumber++;
                    row = Utils.CreateRow(tableModelNamesSheet, rowNumber, cols);

                    AddValue<SSModelNames>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                    AddValue(row, tableRep.Name, "Table Name");
                    AddValue(row, modelRep.Name, "Model Name");
                    AddValue(row, "", "Version Changed");
                    AddValue(row, "", "Reason for Change");

                    StyleRow(row, modelRep, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }

        /// <summary>
        /// Writes one row per index on both tables and annotation classes, with fields, uniqueness,
        /// sort order, deletion mark and metadata. The feature dataset is filled in only for
        /// indexes whose owning name matches a table.
        /// </summary>
        public static void ExportIndexes(DBRep db, GDMEnvironment env, GDMProject project, ISheet indexSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(indexSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(indexSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(indexSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(indexSheet);
            IRow row = null;

            // Get all indexes into a list associated with the table, this todn't technically have to be done but has to because of the way DBRep is structured.
            var tableindexes = db.Tables.Select(w => new KeyValuePair<string, List<IndexRep>>(w.Name, w.Indexes)).Union(db.Annotations.Select(w => new KeyValuePair<string, List<IndexRep>>(w.Name, w.Indexes)));
            // Tables come first and annotations after, each in collection order; this sheet is not
            // sorted by name.
            foreach (var tableIndex in tableindexes)
            {
                foreach (var index in tableIndex.Value)
                {
                    if (deltasOnly && !index.HasChanges())
                        continue;

                    rowNumber++;
                    row = Utils.CreateRow(indexSheet, rowNumber, cols);

                    // The match is case-insensitive; annotation classes are not in db.Tables, so
                    // their index rows leave the Feature Dataset cell blank.
                    TableRep trep = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == tableIndex.Key.ToUpper());
                    if (trep != null)
                        AddValue<SSIndexes>(row, env.Settings, trep.FeatureDataset, "Feature Dataset");

                    AddValue(row, tableIndex.Key, "Table");
                    AddValue(row, index.Name, "Index Name");
                    // Field Names is written through the object overload, so its cell text is
                    // whatever ToString yields for the index's field collection value.
                    AddValue(row, index.Fields, "Field Names");
                    AddValue(row, index.IsUnique, "Is Unique", cellStyleAmber);
                    AddValue(row, index.IsAscending, "Is Ascending", cellStyleAmber);
                    AddDeletionValue(row, index);
                    AddMetatdata(row, index);

                    StyleRow(row, index, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }

        /// <summary>
        /// Writes one row per field and subtype pair (the default subtype -1 included), showing the
        /// domain, default value and, when supportsArcFM is set, the ArcFM field settings. The row
        /// is green or red if the field, the subtype or the pair itself is new or deleted.
        /// </summary>
        public static void ExportFieldSubtypes(DBRep db, GDMEnvironment env, GDMProject project, ISheet fieldSubtypesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(fieldSubtypesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(fieldSubtypesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(fieldSubtypesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(fieldSubtypesSheet);
            IRow row = null;

            foreach (TableRep tableRep in db.Tables.OrderBy(w => w.Name)) // select the tables
            {
                foreach (TableSubtypeRep subtype in tableRep.Subtypes.OrderBy(w => w.SubtypeCode)) // select the subtys
                {
                    foreach (FieldRep fieldRep in tableRep.Fields.OrderBy(w => w.Name)) // select the sfields
                    {
                        FieldSubtypeRep fsr =
                            fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == subtype.SubtypeCode);
                        if (fsr == null && fieldRep.IsDeletedAnyWay) continue;


                        // With deltasOnly, rows come only from pairs whose own subtype properties
                        // report changes; a change on the parent field or subtype alone does not
                        // include the row.
                        if (deltasOnly && !fsr.HasChanges())
                            continue;

                        rowNumber++;
                        row = Utils.CreateRow(fieldSubtypesSheet, rowNumber, cols);

                        AddValue<SSFieldSubtypes>(row, env.Settings, tableRep.FeatureDataset, "Feature Dataset");
                        AddValue(row, tableRep.Name, "Table Name");
                        AddValue(row, subtype.SubtypeCode == -1 ? "Default" : subtype.SubtypeCode.ToString(), "Subtype");
                        AddValue(row, fieldRep.Name, "Field");
                        AddValue(row, fsr.Domain, "Domain", cellStyleAmber);
                        AddValue(row, fsr.DefaultValue, "Default Value", cellStyleAmber);
                        // When supportsArcFM is false these six cells stay as the blank cells
                        // CreateRow made; when it is true, all six columns must exist in the
                        // header or AddValue throws.
                        if (supportsArcFM)
                        {
                            AddValue(row, fsr.Index, "Index", cellStyleAmber);
                            AddValue(row, fsr.Visible, "Visible", cellStyleAmber);
                            AddValue(row, fsr.Editable, "Editable", cellStyleAmber);
                            AddValue(row, fsr.AllowNulls, "Allow Nulls", cellStyleAmber);
                            AddValue(row, fsr.AllowMassUpdate, "Allow Mass Update", cellStyleAmber);
                            AddValue(row, fsr.ClearOnCreate, "Clear On Create", cellStyleAmber);
                        }
                        AddMetatdata(row, fsr);

                        // Parent flags are passed so that adding or removing a whole field or
                        // subtype shades every dependent row, not just rows whose properties
                        // changed.
                        StyleRow(row, fsr, subtype.IsNew || fieldRep.IsNew, subtype.IsDeletedAnyWay || fieldRep.IsDeletedAnyWay, cellStyleGreen, cellStyleRed, cellStyleAmber);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per annotation feature class, sorted by owner, feature dataset and name,
        /// with its settings, the joined symbol ID list, deletion mark and metadata.
        /// </summary>
        public static void ExportAnno(DBRep db, GDMEnvironment env, GDMProject project, ISheet annoSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(annoSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(annoSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(annoSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(annoSheet);
            IRow row = null;

            foreach (var anno in db.Annotations.OrderBy(w => w.Owner).ThenBy(w=>w.FeatureDataset.Value).ThenBy(w => w.Name))
            {
                bool changed;
                string oldValues;

                // The symbol list is built before the delta filter because the row needs both the
                // current list and the old list for the change comment.
                string symbolCodes = GetSymbolCodes(anno, out changed, out oldValues);

                if (deltasOnly && !anno.HasChanges())
                    continue;

                rowNumber++;
                row = Utils.CreateRow(annoSheet, rowNumber, cols);

                AddValue(row, anno.FeatureDataset, "Feature Dataset", cellStyleAmber);
                AddValue(row, anno.Name, "Name");
                AddValue(row, anno.Alias, "Alias", cellStyleAmber);
                AddValue(row, anno.FeatureClass, "Feature Class", cellStyleAmber);
                // The symbol column uses the string overload with an explicit previous value:
                // symbols have no single change flag, so the flag and the old list from
                // GetSymbolCodes drive the amber fill and the comment.
                AddValue(row, symbolCodes, "Symbol IDs", changed, oldValues, cellStyleAmber);
                AddValue(row, anno.RequireSymbolToBeSelected, "Require Symbol ID to be selected", cellStyleAmber);
                AddValue(row, anno.CreateWhenFeaturesAdded, "Create when features added", cellStyleAmber);
                AddValue(row, anno.UpdateWhenShapeModified, "Update when shape is added", cellStyleAmber);
                AddValue(row, anno.ReferenceScale, "Reference Scale", cellStyleAmber);
                AddValue(row, anno.GlobalIDField, "Global ID Field", cellStyleAmber);
                AddValue(row, anno.IsVersioned, "Versioned", cellStyleAmber);
                AddValue(row, anno.VersionedViewName, "Versioned View Name", cellStyleAmber);
                AddValue(row, anno.HasAttachments, "Attachments Enabled", cellStyleAmber);
                AddValue(row, anno.IsArchived, "Archived", cellStyleAmber);
                AddValue(row, anno.IsArcFM, "ArcFM Object", cellStyleAmber);
                AddValue(row, anno.EditorTracking, "Editor Tracking", cellStyleAmber);
                AddDeletionValue(row, anno);
                AddMetatdata(row, anno);

                StyleRow(row, anno, cellStyleGreen, cellStyleRed, cellStyleAmber);
            }
        }

        /// <summary>
        /// Writes one row per label class of every annotation feature class, in collection order,
        /// with its placement, font and symbol settings.
        /// </summary>
        public static void ExportAnnoClasses(DBRep db, GDMEnvironment env, GDMProject project, ISheet classesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(classesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(classesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(classesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(classesSheet);
            IRow row = null;
            foreach (var anno in db.Annotations)
            {
                foreach (var clss in anno.Classes)
                {

                    if (deltasOnly && !clss.HasChanges())
                        continue;

                    rowNumber++;
                    row = Utils.CreateRow(classesSheet, rowNumber, cols);

                    AddValue<SSAnnoClasses>(row, env.Settings, anno.FeatureDataset, "Feature Dataset");
                    AddValue(row, anno.Name, "Feature Class");
                    AddValue(row, clss.Name, "Class Name");
                    AddValue(row, clss.AnnoClassID, "Index", cellStyleAmber);
                    AddValue(row, clss.WhereClause, "Where Clause", cellStyleAmber);
                    AddValue(row, clss.CreateUnplacedElements, "Create Unplaced Elements", cellStyleAmber);
                    AddValue(row, clss.SymbolID, "Symbol ID", cellStyleAmber);
                    AddValue(row, clss.Expression, "Expression", cellStyleAmber);
                    AddValue(row, clss.Parser, "Parser", cellStyleAmber);
                    AddValue(row, clss.FontName, "Font Name", cellStyleAmber);
                    AddValue(row, clss.FontSize, "Font Size", cellStyleAmber);
                    AddValue(row, clss.FontColor, "Font Color", cellStyleAmber);
                    AddValue(row, clss.HaloSize, "Halo Size", cellStyleAmber);
                    AddValue(row, clss.UsesMaplex, "Maplex", cellStyleAmber);
                    AddValue(row, clss.PlaceOverlappingLabels, "Place Overlapping", cellStyleAmber);
                    AddDeletionValue(row, clss);
                    AddMetatdata(row, clss);

                    StyleRow(row, clss, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }

        /// <summary>
        /// Summarises the symbol list as comma-joined IDs. Example: symbol 1 new, symbol 2
        /// unchanged, symbol 3 deleted gives changed = true, oldValues = "2,3" (new ones left out)
        /// and a result of "1,2" (deleted ones left out).
        /// </summary>
        public static string GetSymbolCodes(AnnoRep annoRep, out bool changed, out string oldValues)
        {
            changed = annoRep.Symbols.Count(w => w.IsNew || w.IsDeletedAnyWay) > 0;
            oldValues = string.Join(",", annoRep.Symbols.Where(w => !w.IsNew).Select(w => w.SymbolID.ToString()).ToArray());
            return string.Join(",", annoRep.Symbols.Where(w => !w.IsDeletedAnyWay).Select(w => w.SymbolID.ToString()).ToArray());
        }

        /// <summary>
        /// Resolves header names to column indexes on both sheets and adds a list validation drawn
        /// from one column of the range sheet.
        /// </summary>
        private static void AddRangeValidation(ISheet sheet, string column, string rangeSheetName, string rangeColumn)
        {
            int key = GetCellColumn(sheet, column);
            ISheet rangeSheet = sheet.Workbook.GetSheet(rangeSheetName);
            int rcolumn = GetCellColumn(rangeSheet, rangeColumn);
            AddRangeValidation(sheet, key, rangeSheet, rcolumn);
        }


        /// <summary>
        /// Builds one list validation whose source joins one range reference per range property
        /// with "+", then applies it to the named column from row 1 downward.
        /// </summary>
        private static void AddRangeValidation(ISheet sheet, string column, IEnumerable<SSRangeProperties> rangeProperties)
        {
            int key = GetCellColumn(sheet, column);

            List<string> refs = new List<string>();
            foreach (var range in rangeProperties)
            {
                ISheet rangeSheet = sheet.Workbook.GetSheet(range.RangeSheet);
                int rcolumn = GetCellColumn(rangeSheet, range.RangeField);
                // The range is built from row 1, so the range sheet's header cell is not offered
                // as a choice.
                CellRangeAddress c = NPOIHelper.GetColumnCellRangeAddress(sheet, 1, rcolumn);

                // The reference is formatted with the range sheet's name and absolute addressing,
                // so it points at the same cells from any row it is evaluated on.
                refs.Add(c.FormatAsString(rangeSheet.SheetName, true));
            }

            // Example: two range properties produce a formula of the form
            // 'SheetA'!ref+'SheetB'!ref; with one property no "+" appears.
            string formulaExpression = string.Join("+", refs.ToArray());

            IDataValidationConstraint constraint = NPOIHelper.CreateFormulaListConstraint(sheet.Workbook,
                    sheet,
                    formulaExpression);
            // The validated area starts at row 1, so the header cell of the column is not
            // restricted.
            CellRangeAddressList rangeAddressList = NPOIHelper.GetColumnCellRangeAddressList(sheet, 1, key);
            IDataValidation dataValidation = NPOIHelper.CreateDataValidation(sheet.Workbook,
                sheet, rangeAddressList, constraint);

            sheet.AddValidationData(dataValidation);
        }
        /// <summary>
        /// Index-based form: a dropdown on the target column from row 1 down, fed by the given
        /// column of the range sheet.
        /// </summary>
        private static void AddRangeValidation(ISheet sheet, int column, ISheet rangeSheet, int rangeColumn)
        {
            CellRangeAddress c = NPOIHelper.GetColumnCellRangeAddress(sheet, 1, rangeColumn);
            string formulaExpression = c.FormatAsString(rangeSheet.SheetName, true);

            IDataValidationConstraint constraint = NPOIHelper.CreateFormulaListConstraint(sheet.Workbook,
                    sheet,
                    formulaExpression);

            CellRangeAddressList rangeAddressList = NPOIHelper.GetColumnCellRangeAddressList(sheet, 1, column);

            IDataValidation dataValidation = NPOIHelper.CreateDataValidation(sheet.Workbook,
                sheet, rangeAddressList, constraint);

            sheet.AddValidationData(dataValidation);
        }

        /// <summary>
        /// Restricts the named column, from row 1 down, to a fixed list of values given inline
        /// rather than by a cell range.
        /// </summary>
        private static void AddFixedValidation(ISheet sheet, string column, IEnumerable<string> values)
        {
            IDataValidationConstraint constraint = NPOIHelper.CreateExplicitListConstraint(sheet.Workbook,
                    sheet, values.ToArray());

            int key = GetCellColumn(sheet, column);
            CellRangeAddressList rangeAddressList = NPOIHelper.GetColumnCellRangeAddressList(sheet, 1, key);

            IDataValidation dataValidation = NPOIHelper.CreateDataValidation(sheet.Workbook,
                sheet, rangeAddressList, constraint);

            sheet.AddValidationData(dataValidation);
        }
        /// <summary>
        /// Same as the named form, but with the column already resolved to an index.
        /// </summary>
        private static void AddFixedValidation(ISheet sheet, int column, IEnumerable<string> values)
        {
            IDataValidationConstraint constraint = NPOIHelper.CreateExplicitListConstraint(sheet.Workbook,
                    sheet, values.ToArray());

            CellRangeAddressList rangeAddressList = NPOIHelper.GetColumnCellRangeAddressList(sheet, 1, column);

            IDataValidation dataValidation = NPOIHelper.CreateDataValidation(sheet.Workbook,
                sheet, rangeAddressList, constraint);

            sheet.AddValidationData(dataValidation);
        }

        /// <summary>
        /// Looks up the column by its header text and applies the TRUE/FALSE dropdown.
        /// </summary>
        private static void AddBoolValidation(ISheet sheet, string column)
        {
            int key = GetCellColumn(sheet, column);
            AddBoolValidation(sheet, key);
        }
        /// <summary>
        /// Limits the column to the two literals TRUE and FALSE, which match what GetCellBoolValue
        /// accepts on read-back.
        /// </summary>
        private static void AddBoolValidation(ISheet sheet, int column)
        {
            IDataValidationConstraint constraint = NPOIHelper.CreateExplicitListConstraint(sheet.Workbook,
                    sheet, new string[] { "TRUE", "FALSE" });

            CellRangeAddressList rangeAddressList = NPOIHelper.GetColumnCellRangeAddressList(sheet, 1, column);

            IDataValidation dataValidation = NPOIHelper.CreateDataValidation(sheet.Workbook,
                sheet, rangeAddressList, constraint);

            sheet.AddValidationData(dataValidation);
        }

        /// <summary>
        /// Writes one row per feature dataset, with its spatial reference and metadata; this sheet
        /// has no deletion column.
        /// </summary>
        public static void ExportFDS(DBRep db, GDMEnvironment env, GDMProject project, ISheet fdsSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(fdsSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(fdsSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(fdsSheet.Workbook);


            int rowNumber = 0;
            int cols = GetColumnCount(fdsSheet);
            IRow row = null;

            // The second ThenBy repeats the name key, so the order is owner, then name.
            foreach (var fds in db.FeatureDatasets.OrderBy(w => w.Owner).ThenBy(w => w.Name).ThenBy(w => w.Name))
            {
                if (deltasOnly && !fds.HasChanges())
                    continue;

                rowNumber++;
                row = Utils.CreateRow(fdsSheet, rowNumber, cols);

                AddValue(row, fds.Name, "Name");
                AddValue(row, fds.SpatialReference, "Spatial Reference", cellStyleAmber);
                AddMetatdata(row, fds);

                StyleRow(row, fds, cellStyleGreen, cellStyleRed, cellStyleAmber);
            }
        }

        /// <summary>
        /// Writes one row per spatial reference sorted by name, with its description, deletion mark
        /// and metadata.
        /// </summary>
        public static void ExportSRs(DBRep db, GDMEnvironment env, GDMProject project, ISheet srSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(srSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(srSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(srSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(srSheet);
            IRow row;
            foreach (var sr in db.SpatialReferences.OrderBy(w => w.Name))
            {
                if (deltasOnly && !sr.HasChanges())
                    continue;

                rowNumber++;
                row = Utils.CreateRow(srSheet, rowNumber, cols);

                AddValue(row, sr.Name, "Name");
                AddValue(row, sr.SRInfo, "Information", cellStyleAmber);
                AddDeletionValue(row, sr);
                AddMetatdata(row, sr);

                StyleRow(row, sr, cellStyleGreen, cellStyleRed, cellStyleAmber);
            }
        }

        /// <summary>
        /// Creates a sheet under the schema's name and writes the header cells positionally for the
        /// columns of the chosen export type. The header text written here is what every later
        /// named lookup matches against.
        /// </summary>
        public static ISheet CreateSheet(IWorkbook wb,
            SSBaseSchema tableSchema, out bool hasHeader, GDMSettings settings)
        {
            // add a new sheet target DB
            ISheet sheet = wb.CreateSheet(tableSchema.SheetName);
            IEnumerable<SSColumnInfo> cols = tableSchema.GetColumns(settings.ExportType);

            // hasHeader reports whether the export type yields any columns; with none, the sheet
            // has an empty row 0 and GetColumnCount later returns 0.
            IRow row = CreateRow(sheet, 0, cols.Count());
            hasHeader = cols.Count() > 0;

            int colIndex = 0;
            foreach (var col in cols)
            {
                AddValue(row, col.Name, ref colIndex);
            }

            return sheet;
        }

        /// <summary>
        /// Adds cell validation to the existing sheet named by the schema, one rule per column
        /// according to its validation type. It looks columns up by header name, so CreateSheet
        /// must already have run for this schema.
        /// </summary>
        public static ISheet AddValidation(IWorkbook wb,
            SSBaseSchema tableSchema, GDMSettings settings)
        {
            // add a new sheet target DB
            ISheet sheet = wb.GetSheet(tableSchema.SheetName);
            IEnumerable<SSColumnInfo> cols = tableSchema.GetColumns(settings.ExportType);

            foreach (var col in cols)
            {
              // The three checks are separate ifs; a column has one validation type, so at most
              // one rule is added for it.
              if (col.ValidationType == SSColumnInfo.SSValidationType.Boolean)
                    AddBoolValidation(sheet, col.Name);
              if (col.ValidationType == SSColumnInfo.SSValidationType.Values)
                   AddFixedValidation(sheet, col.Name, col.ValidValues);
              if (col.ValidationType == SSColumnInfo.SSValidationType.Range)
                  AddRangeValidation(sheet, col.Name, col.RangeProperties);
            }

            return sheet;
        }

        /// <summary>
        /// Writes one row per table or feature class, sorted by owner, feature dataset and name,
        /// with all table-level settings, the deletion mark and metadata.
        /// </summary>
        public static void ExportTables(DBRep db, GDMEnvironment env, GDMProject project, ISheet tablesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(tablesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(tablesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(tablesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(tablesSheet);
            IRow row = null;

            foreach (var tableRep in db.Tables.OrderBy(w => w.Owner).ThenBy(w=>w.FeatureDataset.Value).ThenBy(w => w.Name))
            {
                if (deltasOnly && !tableRep.HasChanges())
                    continue;

                rowNumber++;
                row = Utils.CreateRow(tablesSheet, rowNumber, cols);

                AddValue(row, tableRep.FeatureDataset, "Feature Dataset", cellStyleAmber);
                AddValue(row, tableRep.Name, "Name");
                AddValue(row, tableRep.Alias, "Alias", cellStyleAmber);
                AddValue(row, tableRep.Type, "Type", cellStyleAmber);
                AddValue(row, tableRep.GeometryType, "Geometry Type", cellStyleAmber);
                // M and Z flags are written only when the type text is exactly "Feature Class";
                // for other types those cells stay blank.
                if (tableRep.Type.Value == "Feature Class")
                {
                    AddValue(row, tableRep.MValues, "Has M Values", cellStyleAmber);
                    AddValue(row, tableRep.ZValues, "Has Z Values", cellStyleAmber);
                }
                AddValue(row, tableRep.IsGeodatabase, "Geodatabase Table", cellStyleAmber);
                AddValue(row, tableRep.IsVersioned, "Versioned", cellStyleAmber);
                AddValue(row, tableRep.VersionedViewName, "Versioned View Name", cellStyleAmber);
                AddValue(row, tableRep.IsArchived, "Archived", cellStyleAmber);
                AddValue(row, tableRep.HasAttachments, "Attachments Enabled", cellStyleAmber);
                AddValue(row, tableRep.GlobalIDField, "Global ID Field", cellStyleAmber);
                AddValue(row, tableRep.IsArcFM, "ArcFM Object", cellStyleAmber);
                AddValue(row, tableRep.EditorTracking, "Editor Tracking", cellStyleAmber);
                AddValue(row, tableRep.SubtypeField, "Subtype Field", cellStyleAmber);
                AddValue(row, tableRep.SpatialReference, "Spatial Reference", cellStyleAmber);
                AddValue(row, tableRep.GeometricNetwork, "Geometric Network", cellStyleAmber);
                AddValue(row, tableRep.NetworkRole, "Network Role", cellStyleAmber);
                AddValue(row, tableRep.AncillaryRole, "Ancillary Role", cellStyleAmber);
                AddValue(row, tableRep.FMDisplayField, "ArcFM Display Field", cellStyleAmber);
                AddDeletionValue(row, tableRep);
                AddMetatdata(row, tableRep);

                StyleRow(row, tableRep, cellStyleGreen, cellStyleRed, cellStyleAmber);
            }
        }
        /// <summary>
        /// Writes one row per field of every table and annotation class, with type, size,
        /// nullability, subtype role and default-subtype domain and default value.
        /// </summary>
        public static void ExportFields(DBRep db, GDMEnvironment env, GDMProject project, ISheet fieldsSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(fieldsSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(fieldsSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(fieldsSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(fieldsSheet);
            IRow row = null;

            // Tables and annotations are merged into one sequence of their shared base type and
            // are not sorted, so rows follow collection order.
            var allTables = db.Tables.Cast<BaseTableRep>().Union(db.Annotations.Cast<BaseTableRep>());

            foreach (BaseTableRep trep in allTables)
            {
                IEnumerable<FieldRep> folist = trep.Fields;

                // With the ExportRequiredFields setting, AllFields is listed instead of Fields,
                // which can add fields that Fields leaves out.
                if (env.Settings.ExportRequiredFields) {
                    folist = trep.AllFields;
                }

                foreach (FieldRep fieldRep in folist)
                {
                    if (deltasOnly && !fieldRep.HasChanges())
                        continue;

                    rowNumber++;
                    row = Utils.CreateRow(fieldsSheet, rowNumber, cols);

                    AddValue<SSFields>(row, env.Settings, trep.FeatureDataset, "Feature Dataset");
                    AddValue(row, trep.Name, "Table");
                    AddValue(row, fieldRep.Name, "Field Name");
                    AddValue(row, fieldRep.Alias, "Alias", cellStyleAmber);
                    AddValue(row, fieldRep.Type, "Type", cellStyleAmber);
                    AddValue(row, fieldRep.Length, "Length", cellStyleAmber);
                    AddValue(row, fieldRep.PrecisionScale, "Precision/Scale", cellStyleAmber);
                    AddValue(row, fieldRep.AllowNulls, "Allow Nulls", cellStyleAmber);
                    bool isgen;
                    // The Is Subtype cell is shaded amber only when the field is a subtype field
                    // and the out flag is also set; no old-value comment is added for it.
                    bool issub = fieldRep.IsSubtype(out isgen);
                    AddValue(row, issub, "Is Subtype", issub && isgen, cellStyleAmber);

                    // Domain and default value come from the default subtype entry (-1), so each
                    // field is expected to carry one; the lookup result is dereferenced directly.
                    AddValue(row, fieldRep.SubtypeProperties.FirstOrDefault(w=>w.SubtypeCode == -1).Domain, "Domain", cellStyleAmber);
                    AddValue(row, fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1).DefaultValue, "Default Value", cellStyleAmber);
                    AddDeletionValue(row, fieldRep);
                    AddMetatdata(row, fieldRep);

                    StyleRow(row, fieldRep, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }
            /// <summary>
            /// Builds a summary sheet with one row per exported sheet, showing how many items on it
            /// report changes, and links each sheet name to that sheet when the count is above
            /// zero.
            /// </summary>
            public static void ExportSummary(DBRep db, GDMEnvironment env, GDMProject project, ISheet summarySheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            Dictionary<string, int> stats = new Dictionary<string, int>();
            // Keys are sheet names, and Dictionary.Add throws on a repeated key, so each schema
            // class must have a distinct SheetName.
            stats.Add(new SSSRs().SheetName, db.SpatialReferences.Count(w => w.HasChanges()));
            stats.Add(new SSFeatureDatasets().SheetName, db.FeatureDatasets.Count(w => w.HasChanges()));
            stats.Add(new SSTables().SheetName, db.Tables.Count(w => w.HasChanges()));
            stats.Add(new SSFields().SheetName, db.AllTablesAndAnnos.SelectMany(w => w.Fields).Count(w => w.HasChanges()));
            stats.Add(new SSDomains().SheetName, db.Domains.Count(w => w.HasChanges()));
            stats.Add(new SSDomainValues().SheetName, db.Domains.SelectMany(w => w.Values).Count(w => w.HasChanges()));
            stats.Add(new SSRelClasses().SheetName, db.Relationships.Count(w => w.HasChanges()));
            stats.Add(new SSAnnos().SheetName, db.Annotations.Count(w => w.HasChanges()));
            stats.Add(new SSAnnoClasses().SheetName, db.Annotations.SelectMany(w => w.Classes).Count(w => w.HasChanges()));
            stats.Add(new SSTableSubtypes().SheetName, db.Tables.SelectMany(w => w.Subtypes).Count(w => w.HasChanges()));
            // Field subtype, field model name and field program counts read only db.Tables, while
            // the Fields count reads tables and annotations together.
            stats.Add(new SSFieldSubtypes().SheetName, db.Tables.SelectMany(w => w.Fields).SelectMany(w => w.SubtypeProperties).Count(w => w.HasChanges()));
            stats.Add(new SSJunctionRules().SheetName, db.GNJunctionRules.Count(w => w.HasChanges()));
            stats.Add(new SSEdgeRules().SheetName, db.GNEdgeRules.Count(w => w.HasChanges()));
            stats.Add(new SSModelNames().SheetName, db.Tables.SelectMany(w => w.ModelNames).Count(w => w.HasChanges()));
            stats.Add(new SSFieldModelNames().SheetName, db.Tables.SelectMany(w => w.Fields).SelectMany(w => w.ModelNames).Count(w => w.HasChanges()));
            stats.Add(new SSTablePrograms().SheetName, db.Tables.SelectMany(w => w.Subtypes).SelectMany(w => w.Events.Programs).Count(w => w.HasChanges()));
            stats.Add(new SSFieldPrograms().SheetName, db.Tables.SelectMany(w => w.Fields).SelectMany(w => w.SubtypeProperties).SelectMany(w => w.Events.Programs).Count(w => w.HasChanges()));
            stats.Add(new SSIndexes().SheetName, db.Tables.SelectMany(w => w.Indexes).Count(w => w.HasChanges()));


            int cellIndex = 0;

            // Create hyperlink style
            ICellStyle hlink_style = summarySheet.Workbook.CreateCellStyle();
            IFont hlink_font = summarySheet.Workbook.CreateFont();
            hlink_font.Underline = FontUnderlineType.Single;
            NPOIHelper.SetFontColor(summarySheet.Workbook, hlink_font, System.Drawing.Color.Blue);
            hlink_style.SetFont(hlink_font);
            hlink_style.BorderTop = BorderStyle.Thin;
            hlink_style.BorderLeft = BorderStyle.Thin;
            hlink_style.BorderRight = BorderStyle.Thin;
            hlink_style.BorderBottom = BorderStyle.Thin;

            ICellStyle nolink_style = summarySheet.Workbook.CreateCellStyle();
            nolink_style.BorderTop = BorderStyle.Thin;
            nolink_style.BorderLeft = BorderStyle.Thin;
            nolink_style.BorderRight = BorderStyle.Thin;
            nolink_style.BorderBottom = BorderStyle.Thin;

            foreach (var stat in stats)
            {
                // The index is raised before the row is made, so stats fill rows 1 onward and row
                // 0 keeps the header.
                cellIndex++;

                // Rows are made without pre-created cells; AddValue creates each cell it needs
                // through CREATE_NULL_AS_BLANK.
                IRow row = CreateRow(summarySheet, cellIndex);
                // The count is an int, so the object overload stores it as a number instead of
                // text; the returned cell is kept so it can be styled.
                ICell c = AddValue(row, stat.Value, "Delta Count");
                c.CellStyle = nolink_style;
                c = AddValue(row, stat.Key, "Sheet");

                // Only sheets with at least one change get a link. Example: for a sheet named
                // "Domain Values" the address becomes 'Domain Values'!A1, where the quotes allow
                // spaces in the sheet name.
                if (stat.Value > 0)
                {
                    // Create hyperlink
                    ICreationHelper createHelper = summarySheet.Workbook.GetCreationHelper();
                    IHyperlink hlink = createHelper.CreateHyperlink(HyperlinkType.Document);
                    hlink.Address = "'" + stat.Key + "'" + "!A1";
                    c.Hyperlink = hlink;

                    c.CellStyle = hlink_style;
                }
                else
                    c.CellStyle = nolink_style;
            }
        }

        /// <summary>
        /// Fills a two-column information sheet with the connection, the compared source where
        /// there is one, the run time and the assembly version, plus a colour key in comparison
        /// modes.
        /// </summary>
        public static void ExportInfo(DBRep db, GDMEnvironment env, GDMProject project, ISheet infoSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(infoSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(infoSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(infoSheet.Workbook);

            // The sheet-level AddValue overloads read rows with GetRow and do not create them, so
            // all rows are made here first. The highest row used is 9: connection 0, model or
            // second database 1, run time 2, build 3, two skipped rows, then key 6 and colours 7
            // to 9.
            int items = 15;
            int cols = 2;
            for (int i = 0; i < items; i++)
            {
                IRow row = CreateRow(infoSheet, i, cols);
            }

            int rnum = 0;

            AddValue(infoSheet, "Database Connection", rnum, 0);
            AddValue(infoSheet, db.ConnectionName, rnum, 1);
            rnum++;
            bool isComparison = false;
            string oldvalue = "";
            string newvalue = "";
            // Database-to-spreadsheet modes label the two sides Database and Spreadsheet; the next
            // block gives database-to-database modes their own labels, and both write
            // db.ModelFileName as the other source.
            if (env.Mode == ApplicationMode.CompareDBtoSS || env.Mode == ApplicationMode.UpdateDBFromSS)
            {
                AddValue(infoSheet, "Model File Name", rnum, 0);
                AddValue(infoSheet, db.ModelFileName, rnum, 1);
                rnum++;
                isComparison = true;
                oldvalue = "Database";
                newvalue = "Spreadsheet";
            }
            if (env.Mode == ApplicationMode.CompareDBtoDB || env.Mode == ApplicationMode.UpdateDBFromDB)
            {
                AddValue(infoSheet, "Secondary Database", rnum, 0);
                AddValue(infoSheet, db.ModelFileName, rnum, 1);
                rnum++;
                isComparison = true;
                oldvalue = "Primary Database";
                newvalue = "Secondary Database";

            }

            AddValue(infoSheet, "Date Ran", rnum, 0);
            AddValue(infoSheet, DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString(), rnum, 1);
            rnum++;
            AddValue(infoSheet, "Build Number", rnum, 0);
            AddValue(infoSheet, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), rnum, 1);
            rnum++;
            // Two extra increments leave blank rows between the run details and the colour key.
            rnum++;
            rnum++;
            if (isComparison)
            {
                AddValue(infoSheet, "Key", rnum, 0);
                rnum++;
                AddValue(infoSheet, "", rnum, 0, cellStyleGreen);
                // Example in spreadsheet mode: the green row reads "Present in Spreadsheet, not in
                // Database".
                AddValue(infoSheet, string.Format("Present in {0}, not in {1}", newvalue, oldvalue), rnum, 1);
                rnum++;
                AddValue(infoSheet, "", rnum, 0, cellStyleRed);
                // The placeholders are swapped, so in spreadsheet mode the red row reads "Present
                // in Database, not in Spreadsheet".
                AddValue(infoSheet, string.Format("Present in {1}, not in {0}", newvalue, oldvalue), rnum, 1);
                rnum++;
                AddValue(infoSheet, "", rnum, 0, cellStyleAmber);
                AddValue(infoSheet, string.Format("Changed between {0} and {1} (value shown is secondary value)", newvalue, oldvalue), rnum, 1);
                rnum++;

            }
        }

        /// <summary>
        /// Writes one row per domain sorted by name, with field type, coded/range type, sort,
        /// limits, description, deletion mark and metadata.
        /// </summary>
        public static void ExportDomains(DBRep db, GDMEnvironment env, GDMProject project, ISheet domainsSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(domainsSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(domainsSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(domainsSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(domainsSheet);

            foreach (var domain in db.Domains.OrderBy(w => w.Name))
            {
                if (deltasOnly && !domain.HasChanges())
                    continue;

                rowNumber++;
                IRow row = Utils.CreateRow(domainsSheet, rowNumber, cols);

                AddValue(row, domain.Name, "Domain Name");
                AddValue(row, domain.Type, "Field Type", cellStyleAmber);
                // The type label comes from a flag, so the old label is its opposite. Example: a
                // domain that is now coded value with the flag changed is shaded amber with the
                // comment "Previously: Range".
                AddValue(row, domain.IsCodedValue.Value ? "Coded Value" : "Range", 
                    "Type", domain.IsCodedValue.Changed, !domain.IsCodedValue.Value ? "Coded Value" : "Range", cellStyleAmber);
                AddValue(row, domain.Sort, "Sort");
                AddValue(row, domain.MinValue, "Min Value", cellStyleAmber);
                AddValue(row, domain.MaxValue, "Max Value", cellStyleAmber);
                AddValue(row, domain.Description, "Domain Description", cellStyleAmber);
                AddDeletionValue(row, domain);
                AddMetatdata(row, domain);

                StyleRow(row, domain, cellStyleGreen, cellStyleRed, cellStyleAmber);
            }
        }

        /// <summary>
        /// Writes one row per coded value, with domains sorted by name and values sorted by code.
        /// </summary>
        public static void ExportDomainValues(DBRep db, GDMEnvironment env, GDMProject project, ISheet domainValuesSheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            // Create hilight styles
            ICellStyle cellStyleGreen = GetGreenStyle(domainValuesSheet.Workbook);
            ICellStyle cellStyleRed = GetRedStyle(domainValuesSheet.Workbook);
            ICellStyle cellStyleAmber = GetAmberStyle(domainValuesSheet.Workbook);

            int rowNumber = 0;
            int cols = GetColumnCount(domainValuesSheet);

            foreach (var domain in db.Domains.OrderBy(w => w.Name))
            {
                foreach (var dv in domain.Values.OrderBy(w => w.Value))
                    {
                    if (deltasOnly && !dv.HasChanges())
                        continue;

                    rowNumber++;
                    IRow row = Utils.CreateRow(domainValuesSheet, rowNumber, cols);

                    AddValue(row, domain.Name, "Domain Name");
                    AddValue(row, dv.Value, "Code");
                    AddValue(row, dv.Description, "Description", cellStyleAmber);
                    AddDeletionValue(row, dv);
                    AddMetatdata(row, dv);

                    StyleRow(row, dv, cellStyleGreen, cellStyleRed, cellStyleAmber);
                }
            }
        }

        /// <summary>
        /// Shades the whole row green when the item or a parent is new and red when the item or a
        /// parent is deleted. The red check runs second, so red wins when both apply.
        /// </summary>
        private static void StyleRow<T>(IRow row, BaseRep<T> rep, 
            bool parentsNew, bool parentsDeleted, ICellStyle cellStyleGreen, ICellStyle cellStyleRed, ICellStyle cellStyleAmber)
        {
            // The non-short-circuit | evaluates both operands; the result is the same as with ||.
            if (rep.IsNew | parentsNew)
            {
                row.RowStyle = cellStyleGreen;
                // Cells are reached by position in row.Cells, which matches column index because
                // CreateRow made a cell for every header column.
                for (int i = 0; i < row.LastCellNum; i++)
                    row.Cells[i].CellStyle = cellStyleGreen;
            }

            if (rep.IsDeletedAnyWay | parentsDeleted)
            {
                row.RowStyle = cellStyleRed;
                for (int i = 0; i < row.LastCellNum; i++)
                    row.Cells[i].CellStyle = cellStyleRed;
            }
        }

        /// <summary>
        /// Same shading using only the item's own flags, with one extra rule for items marked for
        /// deletion.
        /// </summary>
        private static void StyleRow<T>(IRow row, BaseRep<T> rep, ICellStyle cellStyleGreen, ICellStyle cellStyleRed, ICellStyle cellStyleAmber)
        {
            if (rep.IsNew)
            {
                row.RowStyle = cellStyleGreen;
                for (int i = 0; i < row.LastCellNum; i++)
                    row.Cells[i].CellStyle = cellStyleGreen;
            }

            // Equivalent to IsDeletedAnyWay && (!IsMarkedForDeletion || ExistsInSource): an item
            // marked for deletion that does not exist in the source is not shaded red.
            if (rep.IsDeletedAnyWay && (!rep.IsMarkedForDeletion || (rep.IsMarkedForDeletion && rep.ExistsInSource)))
            {
                row.RowStyle = cellStyleRed;
                for (int i = 0; i < row.LastCellNum; i++)
                    row.Cells[i].CellStyle = cellStyleRed;
            }
        }

        /// <summary>
        /// Each call creates a new style object in the workbook, so an export creates three styles
        /// each time it runs.
        /// </summary>
        private static ICellStyle GetAmberStyle(IWorkbook wb)
        {
            // Create amber style
            ICellStyle amber_style = wb.CreateCellStyle();
            amber_style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, amber_style, NPOIHelper.LightOrange);

            return amber_style;
        }

        private static ICellStyle GetGreenStyle(IWorkbook wb)
        {
            // Create green style
            ICellStyle green_style = wb.CreateCellStyle();
            green_style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, green_style, NPOIHelper.LightGreen);

            return green_style;
        }

        private static ICellStyle GetRedStyle(IWorkbook wb)
        {
            // Create red style
            ICellStyle red_style = wb.CreateCellStyle();
            red_style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(wb, red_style, NPOIHelper.LightRed);

            return red_style;
        }

        /// <summary>
        /// Returns the header row's LastCellNum, which is one past the last header column, or 0
        /// when the sheet has no row 0.
        /// </summary>
        private static int GetColumnCount(ISheet sheet)
        {
            IRow headerRow = sheet.GetRow(0);
            if (headerRow == null) return 0;
            return headerRow.LastCellNum;
        }

        /// <summary>
        /// Writes a real boolean cell and shades it amber when changed; unlike the string forms, no
        /// comment with the old value is added.
        /// </summary>
        private static void AddValue(IRow row, bool val, string columnName, 
            bool hasChanged, ICellStyle cellStyleAmber)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + columnName);
            row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(val);
            if (hasChanged)
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = cellStyleAmber;
            }
        }

        /// <summary>
        /// Writes text, or leaves the cell blank for null or empty text, and when hasChanged is set
        /// shades the cell amber and attaches "Previously: " plus the given old value.
        /// </summary>
        private static void AddValue(IRow row, string val, string columnName, bool hasChanged, string previousValue, 
            ICellStyle cellStyleAmber)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + columnName);
            if (val == null || val == "")
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            }
            else
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(val.ToString());
            }
            if (hasChanged)
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = cellStyleAmber;
                AddComment(row.Sheet, row, cellIndex, "Previously: " + previousValue);
            }
        }

        /// <summary>
        /// Attaches a note to a cell. Any exception from building the drawing or the comment is
        /// swallowed, so the value is still written and the export goes on, just without the note.
        /// </summary>
        private static void AddComment(ISheet sheet, IRow row, int colIndex, string commentVal)
        {
            try
            {
                IDrawing patriarch = sheet.CreateDrawingPatriarch();
                IClientAnchor anchor = NPOIHelper.CreateAnchor(sheet.Workbook, 0, 0, 0, 0, 0, 0, 2, 2);
                IComment cellComment = patriarch.CreateCellComment(anchor);
                cellComment.String = NPOIHelper.CreateTextString(sheet.Workbook, commentVal);
                cellComment.Author = "";
                NPOIHelper.FormatComment(sheet, cellComment);
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellComment = cellComment;
            }
            catch (Exception)
            {
                // The NPOI component has multiple defects, this prevents the crash from 
                // stopping the export process
            }
        }



        /// <summary>
        /// Like the BaseValue overload below, but the cell text comes from actualValue rather than
        /// val.Value; only the change flag and the old value are read from val.
        /// </summary>
        private static void AddValue<T>(IRow row, BaseValue<T> val, string actualValue, string columnName, ICellStyle cellStyleAmber)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + columnName);

            bool addString = true;

            if (actualValue == null || actualValue.ToString() == "")
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            }
            else
            {
                // Boolean values are stored as real boolean cells; addString is cleared so no text
                // comment is added for them, only the amber fill.
                if (typeof(T) == typeof(bool))
                {
                    var bc = ((BoolValue)(object)val);
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(bc.Value);
                    addString = false;

                }
                else
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(actualValue.ToString());
                
            }
            // A missing old value is shown as an empty string, giving a comment of just
            // "Previously: ".
            if (val.Changed)
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = cellStyleAmber;
                if (addString)
                {
                    string oldVal = "";
                    if (val.OldValue == null)
                        oldVal = "";
                    else
                    {
                        oldVal = val.OldValue.ToString();
                    }
                    AddComment(row.Sheet, row, cellIndex, "Previously: " + oldVal);
                }
            }
        }

        
        /// <summary>
        /// Reads a property off a new instance of the property's declaring type. Example: for w
        /// =&gt; w.SheetName it creates that type with its parameterless constructor and returns
        /// the instance's SheetName. Any body that is not a member access returns default(TValue).
        /// </summary>
        public static TValue EvaluateExpression<TModel, TValue>(Expression<Func<TModel, TValue>> expression)
        {
            var memberexpression = expression.Body as MemberExpression;
            if (memberexpression == null) { return default(TValue); }
            var modelTypeArchetype = memberexpression.Member.DeclaringType;

            // Make a default instance of the type so we can have an instance to invoke against    
            var modelInstance = (TModel)Activator.CreateInstance(modelTypeArchetype);
            var expressionFunc = expression.Compile();
          
            // Invoke the expression as a normal function (passing along the default model instance as the parameter)
            return expressionFunc.Invoke(modelInstance);
        }


        /// <summary>
        /// Same writing rules as the named BaseValue overload, but the column name is taken from a
        /// property of a schema type through EvaluateExpression.
        /// </summary>
        private static void AddValue<T, TModel, TValue>(IRow row, BaseValue<T> val, Expression<Func<TModel, TValue>> expression, ICellStyle cellStyleAmber)
        {
            TValue cellName = EvaluateExpression(expression);

            int cellIndex = GetCellColumn(row.Sheet, cellName.ToString());
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + cellName);

            bool addString = true;
            T cell = val.Value;
            if (cell == null || cell.ToString() == "")
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            }
            else
            {
                if (typeof(T) == typeof(bool))
                {
                    var bc = (BoolValue)(object)val;
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(bc.Value);
                    addString = false;

                }
                else
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(cell.ToString());

            }
            if (val.Changed)
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = cellStyleAmber;
                if (addString)
                {
                    string oldVal = "";
                    if (val.OldValue == null)
                        oldVal = "";
                    else
                    {
                        oldVal = val.OldValue.ToString();
                    }
                    AddComment(row.Sheet, row, cellIndex, "Previously: " + oldVal);
                }
            }
        }

       
        /// <summary>
        /// Main writer for change-tracked values: empty values give a blank cell, booleans give
        /// boolean cells, other values give their text, and a changed value is shaded amber with
        /// its old value as a comment.
        /// </summary>
        private static void AddValue<T>(IRow row, BaseValue<T> val, string columnName, ICellStyle cellStyleAmber)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + columnName);

            bool addString = true;
            T cell = val.Value;
            // A null or empty value returns early into the blank branch, so the nullable-boolean
            // branch below only ever sees a value that is present and .Value.Value cannot be empty
            // there.
            if (cell == null || cell.ToString() == "")
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            }
            else
            {
                if (typeof(T) == typeof(bool))
                {

                    var bc = (BoolValue)(object)val;
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(bc.Value);
                    addString = false;

                }
                else if (typeof(T) == typeof(bool?))
                {
                    // Nullable booleans come as one of two value classes; both are written as
                    // boolean cells and skip the old-value comment.
                    if (val is BoolNullValue)
                    {
                        var dc = (BoolNullValue)(object)val;
                        row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(dc.Value.Value);
                        addString = false;
                    }
                    else
                    {
                        var bc = (BoolNAValue)(object)val;
                        row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(bc.Value.Value);
                        addString = false;
                    }
                }
                else
                    row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(cell.ToString());

            }
            // Only non-boolean changes get the comment, so a changed boolean shows just the amber
            // fill.
            if (val.Changed)
            {
                row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = cellStyleAmber;
                if (addString)
                {
                    string oldVal = "";
                    if (val.OldValue == null)
                        oldVal = "";
                    else
                    {
                        oldVal = val.OldValue.ToString();
                    }
                    AddComment(row.Sheet, row, cellIndex, "Previously: " + oldVal);
                }
            }
        }

        /// <summary>
        /// Writes a value only when schema type T shows the column for the current export type, so
        /// optional columns that are hidden for that export type are skipped instead of making the
        /// header lookup throw.
        /// </summary>
        private static void AddValue<T>(IRow row, GDMSettings settings, object val, string columnName)
        {
            var tinstance = (SSBaseSchema)Activator.CreateInstance(typeof(T));
            if (tinstance.ShowColumn(settings.ExportType, columnName))
                AddValue(row, val, columnName);
        }

        /// <summary>
        /// Writes any value by column name and returns the cell so the caller can style it; a
        /// column name missing from the header throws.
        /// </summary>
        private static ICell AddValue(IRow row, object val, string columnName)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + columnName);

            ICell c = row.GetCell(cellIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK);
            if (val == null || val.ToString() == "")
            {
                c.SetCellType(CellType.Blank);
            }
            else
            {
                // Ints are stored as numbers, so counts can be sorted and summed in the sheet;
                // other values, including other numeric types, are stored as their ToString text.
                if ( val is int ) c.SetCellValue((double)(int)val);                
                else c.SetCellValue(val.ToString());
            }
            return c;
        }

        /// <summary>
        /// Positional writer used for headers and the error list: it fills the cell at colIndex and
        /// moves the index one column right.
        /// </summary>
        private static void AddValue(IRow row, string val, ref int colIndex)
        {
            if (val == null || val == "")
            {
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
                
            }
            else
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(val);
            colIndex = colIndex + 1;
        }

        /// <summary>
        /// Writes by row and column index; the row must already exist, since GetRow gives no new
        /// row.
        /// </summary>
        private static void AddValue(ISheet sheet, string val, int rowIndex, int colIndex)
        {
            IRow row = sheet.GetRow(rowIndex);
            if (val == null || val == "")
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            else
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(val);
        }

        /// <summary>
        /// Same as the previous overload, then applies the style even to a blank cell, which lets
        /// the info sheet show empty colour swatches.
        /// </summary>
        private static void AddValue(ISheet sheet, string val, int rowIndex, int colIndex, ICellStyle style)
        {
            IRow row = sheet.GetRow(rowIndex);
            if (val == null || val == "")
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellType(CellType.Blank);
            else
                row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(val);

            row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK).CellStyle = style;
        }

        /// <summary>
        /// Writes one row per relationship class in collection order, with origin and destination
        /// tables, keys, cardinality and labels.
        /// </summary>
        public static void ExportRelClasses(DBRep db, GDMEnvironment env, GDMProject project, ISheet sheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            ICellStyle green = GetGreenStyle(sheet.Workbook);
            ICellStyle amber = GetAmberStyle(sheet.Workbook);
            ICellStyle red = GetRedStyle(sheet.Workbook);

            IRow row = null;
            int cols = GetColumnCount(sheet);
            // Data starts at row 1 below the header, and the index only advances when a row is
            // written, so skipped items leave no gaps.
            int rowIndex = 1;

            foreach (var relClass in db.Relationships)
            {
                if (deltasOnly && !relClass.HasChanges())
                    continue;

                row = CreateRow(sheet, rowIndex, cols);

                // Fill in row                                             
                AddValue(row, relClass.FeatureDataset, "Feature Dataset", amber);
                AddValue(row, relClass.Name, "Name");
                AddValue(row, relClass.OriginTable, "Origin Table", amber);
                AddValue(row, relClass.DestinationTable, "Destination Table", amber);
                AddValue(row, relClass.RelationshipType, "Relationship Type", amber);
                AddValue(row, relClass.ForwardPathLabel, "Forward Path Label", amber);
                AddValue(row, relClass.BackwardPathLabel, "Backward Path Label", amber);
                AddValue(row, relClass.MessageDirection, "Message Direction", amber);
                AddValue(row, relClass.Cardinality, "Cardinality", amber);
                AddValue(row, relClass.Attributed, "Attributed", amber);
                AddValue(row, relClass.OriginPrimaryKey, "Origin Primary Key", amber);
                AddValue(row, relClass.OriginForeignKey, "Origin Foreign Key", amber);
                AddValue(row, relClass.DestinationPrimaryKey, "Destination Primary Key", amber);
                AddValue(row, relClass.DestinationForeignKey, "Destination Foreign Key", amber);
                AddDeletionValue(row, relClass);
                AddMetatdata(row, relClass);

                // Shade row according to coloured modification
                StyleRow(row, relClass, green, red, amber);

                // Write row to sheet
                rowIndex = rowIndex + 1;
            }
        }

        /// <summary>
        /// Returns true only when the named table exists and its geometric network name equals gn,
        /// both compared without regard to case; a table with no network value returns false.
        /// </summary>
        public static bool FCInGN(DBRep db, string featureclass, string gn)
        {
            var tablerep = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == featureclass.ToUpper());
            if (tablerep == null)
                return false;

            if (tablerep.GeometricNetwork.Value != null && tablerep.GeometricNetwork.Value.ToUpper() == gn.ToUpper())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a subtype description into its code. Example: a table with no subtype field gives
        /// 0, a matching description (case-insensitive) gives its code, and an unknown class or
        /// unmatched description gives -1 unless the class is in GNJunctionDatasets, which gives 0.
        /// </summary>
        public static int GetSubtypeCode(DBRep db, string featureclass, string description)
        {

            var tablerep = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == featureclass.ToUpper());
            if (tablerep != null)
            {
                // Only an empty string counts as no subtype field here; the value is not checked
                // for null.
                if (tablerep.SubtypeField.Value == "")
                {
                    return 0;
                }

                var subrep = tablerep.Subtypes.FirstOrDefault(w => w.Description.Value.ToUpper() == description.ToUpper());

                if (subrep != null)
                {
                    return subrep.SubtypeCode;
                }
            }
            // Reached both for unknown classes and for tables whose subtypes did not match the
            // description.
            if (db.GNJunctionDatasets.Contains(featureclass))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Inverse of GetSubtypeCode for rule sheets. Example: code 5 on an unknown class not in
        /// the junction datasets comes back as "5", so the sheet still shows something for
        /// unmatched codes.
        /// </summary>
        private static string GetSubtypeDescription(DBRep db, string featureclass, int code)
        {

            var tablerep = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == featureclass.ToUpper());
            if (tablerep != null)
            {
                if (tablerep.SubtypeField.Value == "")
                {
                    return "";
                }

                var subrep = tablerep.Subtypes.FirstOrDefault(w => w.SubtypeCode == code);

                if (subrep != null)
                {
                    return subrep.Description.Value;
                }
            }
            if (db.GNJunctionDatasets.Contains(featureclass))
            {
                return "";
            }
            return code.ToString();
        }



        /// <summary>
        /// Writes one row per geometric network junction rule in collection order, showing subtypes
        /// by description and shading count limits and the default flag amber when they change.
        /// </summary>
        public static void ExportJunctionRules(DBRep db, GDMEnvironment env, GDMProject project, ISheet sheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            ICellStyle green = GetGreenStyle(sheet.Workbook);
            ICellStyle amber = GetAmberStyle(sheet.Workbook);
            ICellStyle red = GetRedStyle(sheet.Workbook);

            IRow row = null;
            int cols = GetColumnCount(sheet);
            int rowIndex = 1;

            foreach (var junctionRule in db.GNJunctionRules)
            {
                if (deltasOnly && !junctionRule.HasChanges())
                    continue;

                // Create the row
                row = Utils.CreateRow(sheet, rowIndex, cols);

                // Fill in row
                AddValue(row, junctionRule.GeometricNetwork, "Geometric Network");
                AddValue(row, junctionRule.JunctionFeatureClass, "Junction Feature Class");
                // Codes are written as subtype descriptions, which GetSubtypeCode can map back to
                // codes when the sheet is read.
                AddValue(row, GetSubtypeDescription(db, junctionRule.JunctionFeatureClass, junctionRule.JunctionSubtypeCode), "Junction Subtype");
                AddValue(row, junctionRule.EdgeFeatureClass, "Edge Feature Class");
                AddValue(row, GetSubtypeDescription(db, junctionRule.EdgeFeatureClass, junctionRule.EdgeSubtypeCode), "Edge Subtype");
                AddValue(row, junctionRule.MinJ, "Minimum Junctions", amber);
                AddValue(row, junctionRule.MaxJ, "Maximum Junctions", amber);
                AddValue(row, junctionRule.MinE, "Minimum Edges", amber);
                AddValue(row, junctionRule.MaxE, "Maximum Edges", amber);
                AddValue(row, junctionRule.Default, "Default", amber);
                AddDeletionValue(row, junctionRule);
                AddMetatdata(row, junctionRule);

                // Shade row according to coloured modification
                StyleRow(row, junctionRule, green, red, amber);

                // Write row to sheet
                rowIndex = rowIndex + 1;
            }
        }


        /// <summary>
        /// COM exceptions go to the ESRI error code interpreter, which may use defaultMessage;
        /// every other exception returns its own Message and ignores defaultMessage.
        /// </summary>
        public static string GetExceptionMessage(Exception ex, string defaultMessage = null)
        {
            if (ex is COMException)
            {
                return Errors.ESRIErrorCodeInterpreter.GetComExceptionMessage((COMException)ex, defaultMessage);
            }
            else return ex.Message;
        }

        /// <summary>
        /// Writes one row per edge connectivity rule in collection order, with each of the three
        /// feature classes followed by its subtype description.
        /// </summary>
        public static void ExportEdgeRules(DBRep db, GDMEnvironment env, GDMProject project, ISheet sheet, bool deltasOnly = false, bool supportsArcFM = true)
        {
            ICellStyle green = GetGreenStyle(sheet.Workbook);
            ICellStyle amber = GetAmberStyle(sheet.Workbook);
            ICellStyle red = GetRedStyle(sheet.Workbook);

            IRow row = null;
            int cols = GetColumnCount(sheet);
            int rowIndex = 1;

            foreach (var edgeRule in db.GNEdgeRules)
            {
                if (deltasOnly && !edgeRule.HasChanges())
                    continue;

                // Create the row
                row = Utils.CreateRow(sheet, rowIndex, cols);

                // Fill in row
                AddValue(row, edgeRule.GeometricNetwork, "Geometric Network");
                AddValue(row, edgeRule.FromEdgeFeatureClass, "From Edge Feature Class");
                AddValue(row, GetSubtypeDescription(db, edgeRule.FromEdgeFeatureClass, edgeRule.FromEdgeSubtypeCode), "From Edge Subtype");
                AddValue(row, edgeRule.ToEdgeFeatureClass, "To Edge Feature Class");
                AddValue(row, GetSubtypeDescription(db, edgeRule.ToEdgeFeatureClass, edgeRule.ToEdgeSubtypeCode), "To Edge Subtype");
                AddValue(row, edgeRule.JunctionFeatureClass, "Junction Feature Class");
                AddValue(row, GetSubtypeDescription(db, edgeRule.JunctionFeatureClass, edgeRule.JunctionSubtypeCode), "Junction Subtype");
                AddValue(row, edgeRule.Default, "Default", amber);
                AddDeletionValue(row, edgeRule);
                AddMetatdata(row, edgeRule);

                // Shade row according to coloured modification
                StyleRow(row, edgeRule, green, red, amber);

                // Write row to sheet
                rowIndex = rowIndex + 1;
            }
        }

        /// <summary>
        /// Writes the three shared metadata columns; every sheet that calls this must have all
        /// three headers or the lookup throws.
        /// </summary>
        private static void AddMetatdata<T>(IRow row, MetadataRep<T> rep)
        {
            AddValue(row, rep.VersionChanged, "Version Changed");
            AddValue(row, rep.ChangeSource, "Reason for Change");
            AddValue(row, rep.LongDescription, "Long Description");
        }

        /// <summary>
        /// Writes "Y" for any kind of deletion and leaves the cell empty otherwise;
        /// ReadAbstractFields accepts this "Y" back as a deletion mark.
        /// </summary>
        private static void AddDeletionValue<T>(IRow row, BaseRep<T> rep)
        {
            AddValue(row, rep.IsDeletedAnyWay ? "Y" : "", "Marked for Delete");
            AddMissingComment(row, "Marked for Delete", rep);
        }

        /// <summary>
        /// Notes "Missing from spreadsheet" on the deletion cell for items missing from the target
        /// that are not marked for deletion.
        /// </summary>
        private static void AddMissingComment<T>(IRow row, string field, BaseRep<T> rep)
        {
            if (rep.IsMarkedForDeletion) return;
            if (!rep.IsMissingFromTarget) return;
            int cellIndex = GetCellColumn(row.Sheet, field);
            if (cellIndex < 0) throw new Exception("Invalid Column Name: " + field);
            AddComment(row.Sheet, row, cellIndex, "Missing from spreadsheet");
        }

        /// <summary>
        /// Gives every header cell bold text on a grey fill; the sheet must already have row 0.
        /// </summary>
        public static void MakeHeaderBold(ISheet sheet)
        {
            IRow headerrow = sheet.GetRow(0);
            IFont bold_font = sheet.Workbook.CreateFont();            
            bold_font.Boldweight = (short)FontBoldWeight.Bold;

            ICellStyle header_style = sheet.Workbook.CreateCellStyle();
            header_style.FillPattern = FillPattern.SolidForeground;
            NPOIHelper.SetStyleColor(sheet.Workbook, header_style, NPOIHelper.Grey25Percent);
            header_style.SetFont(bold_font);
            for (int i = 0; i < headerrow.LastCellNum; i++)
                headerrow.Cells[i].CellStyle = header_style;
        }

        /// <summary>
        /// Auto-sizes each column that has a header cell; how long this takes depends on the number
        /// of rows NPOI measures.
        /// </summary>
        public static void AutosizeColumns(ISheet sheet)
        {
            IRow headerrow = sheet.GetRow(0);

            for (int i = 0; i < headerrow.LastCellNum; i++)
            {
                sheet.AutoSizeColumn(i);
            }
        }

        /// <summary>
        /// Puts a filter over the header and every row down to the last one, and freezes row 0 so
        /// the header stays visible while scrolling.
        /// </summary>
        public static void SetAutoFilter(ISheet sheet)
        {
            IRow headerrow = sheet.GetRow(0);
            // The filter range is built from the header's LastCellNum, so it covers exactly the
            // header columns.
            sheet.SetAutoFilter(new CellRangeAddress(0, sheet.LastRowNum, 0, headerrow.LastCellNum - 1));
            sheet.CreateFreezePane(0, 1);
        }

        /// <summary>
        /// Creates a row and one empty cell for each column index below columns, so later code can
        /// reach every cell by position.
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
        /// Creates an empty row; callers add cells through GetCell with CREATE_NULL_AS_BLANK.
        /// </summary>
        public static IRow CreateRow(ISheet sheet, int index)
        {
            return sheet.CreateRow(index);
        }

        /// <summary>
        /// Pushes a parent's deletion and missing flags down to a child: a child of a parent marked
        /// for deletion is marked too and stops counting as new. Neither flag is cleared when the
        /// parent's flag is off.
        /// </summary>
        public static void SetChildProperties<T, U>(BaseRep<T> parent, BaseRep<U> child)
        {
            if (parent.IsMarkedForDeletion)
            {
                child.IsMarkedForDeletion = true;
                child.IsNew = false;
            }
            if (parent.IsMissingFromTarget)
            {
                child.IsMissingFromTarget = true;
            }
        }

        /// <summary>
        /// Reads the metadata columns of the given row number; the row must exist.
        /// </summary>
        public static void ReadAbstractFields<T>(ISheet sheet, int rowNum, MetadataRep<T> rep, bool isNew)
        {
            IRow row = sheet.GetRow(rowNum);
            ReadAbstractFields(row, rep, isNew);
        }

        /// <summary>
        /// Reads the deletion column, or the older "Change Type" column, and treats "D" or "Y" in
        /// any case as a delete; missing column or text means not marked.
        /// </summary>
        public static bool IsMarkedForDelete(IRow row)
        {
            string changeType = Utils.GetCellValue(row, "Marked for Delete", "Change Type", true);
            return changeType != null && (changeType.ToUpper() == "D" || changeType.ToUpper() == "Y");
        }

        /// <summary>
        /// Copies the metadata columns of a spreadsheet row onto a rep. Older sheets are handled by
        /// falling back to "Change Type" for the deletion mark and to "Description" for the long
        /// description.
        /// </summary>
        public static void ReadAbstractFields<T>(IRow row, MetadataRep<T> rep, bool isNew)
        {
            string changeType = Utils.GetCellValue(row, "Marked for Delete", "Change Type", true);
            string versionChanged = Utils.GetCellValue(row, "Version Changed");
            string changeSource = Utils.GetCellValue(row, "Reason for Change");
            string longDescription = Utils.GetCellValue(row, "Long Description", "Description", true);

            // Example: "y" or "d" marks deletion; "N", "" or a missing column do not.
            bool wantMarkDelete = changeType != null && (changeType.ToUpper() == "D" || changeType.ToUpper() == "Y");

            rep.VersionChanged = versionChanged;
            rep.ChangeSource = changeSource;
            rep.LongDescription = longDescription;
            rep.IsMarkedForDeletion = wantMarkDelete;
            if (isNew) rep.IsNew = !rep.IsMarkedForDeletion; // An deleted item may have already been marked new, so only change the state to new if 
        }

        /// <summary>
        /// Copies the metadata and the deletion mark from rep1 to rep2; IsNew and other flags are
        /// left as they are.
        /// </summary>
        public static void CopyMetadata<T>(MetadataRep<T> rep1, MetadataRep<T> rep2)
        {
            rep2.VersionChanged = rep1.VersionChanged;
            rep2.ChangeSource = rep1.ChangeSource;
            rep2.LongDescription = rep1.LongDescription;
            rep2.IsMarkedForDeletion = rep1.IsMarkedForDeletion;
        }

        /// <summary>
        /// Recognises shape length and area field names in any case, with dot or underscore
        /// separators and the ST function forms, so callers can treat them apart from user fields.
        /// </summary>
        public static bool ShapeDimensionField(string fieldName)
        {
            switch(fieldName.ToUpper())
            {
                case "SHAPE.LENGTH":
                case "SHAPE.LEN":
                case "SHAPE.AREA":
                case "SHAPE_LENGTH":
                case "SHAPE_LEN":
                case "SHAPE_AREA":
                case "SHAPE.STAREA()":
                case "SHAPE.STLENGTH()":               
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads a cell by position. Returns null when the row is missing and "" when the cell is
        /// missing; numbers and booleans use .NET formatting, so 3.0 reads as "3" and true as
        /// "True", and formulas are read from their cached result.
        /// </summary>
        private static string GetCellValue(ISheet sheet, int rowIndex, int cellIndex, bool trim)
        {
            IRow row = sheet.GetRow(rowIndex);
            if (row == null) return null;

            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue.ToString();
                }
                else if (cell.CellType == CellType.Boolean)
                {
                    return cell.BooleanCellValue.ToString();
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Numeric)
                    {
                        return cell.NumericCellValue.ToString();
                    }
                    else if (cell.CachedFormulaResultType == CellType.Boolean)
                    {
                        return cell.BooleanCellValue.ToString();
                    }
                    else
                    {
                        if (trim) return cell.StringCellValue.Trim();
                        else return cell.StringCellValue;
                    }
                }
                else
                {
                    if (trim) return cell.StringCellValue.Trim();
                    else return cell.StringCellValue;
                }
            }
            else return "";

        }

        /// <summary>
        /// Reads a cell by header name; a missing column gives null when ignoreerror is set and
        /// InvalidColumnException otherwise.
        /// </summary>
        public static string GetCellValue(ISheet sheet, int rowIndex, string columnName, bool ignoreerror = false, bool trim = false)
        {
            int cellIndex = GetCellColumn(sheet, columnName);
            if (cellIndex < 0) {
                if (ignoreerror) return null;
                throw new InvalidColumnException();
            }

            return GetCellValue(sheet, rowIndex,cellIndex, trim);
        }

        /// <summary>
        /// Nullable reader that takes TRUE or YES in any case as true. Returns null for a missing
        /// column when returnMissing is set, and false when the cell is absent or holds a formula
        /// with a numeric result. A call with only two arguments binds to the non-nullable overload
        /// below, not this one.
        /// </summary>
        public static bool? GetCellBoolValue(IRow row, string columnName, bool returnMissing = true)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) { 
                if (returnMissing) return null;
                throw new InvalidColumnException();
            }

            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Boolean)
                {
                    return cell.BooleanCellValue;
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Boolean)
                    {
                        return cell.BooleanCellValue;
                    }
                    else if (cell.CachedFormulaResultType == CellType.String)
                    {
                        return cell.StringCellValue.ToUpper() == "TRUE" || cell.StringCellValue.ToUpper() == "YES";
                    }
                }
                else
                {
                    return cell.StringCellValue.ToUpper() == "TRUE" || cell.StringCellValue.ToUpper() == "YES";
                }
            }
            return false;
        }

        /// <summary>
        /// Strict reader: a missing column throws, only TRUE in any case counts as true for text,
        /// and an absent cell gives false.
        /// </summary>
        public static bool GetCellBoolValue(IRow row, string columnName)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new InvalidColumnException();

            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Boolean)
                {
                    return cell.BooleanCellValue;
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Boolean)
                    {
                        return cell.BooleanCellValue;
                    }
                    else if (cell.CachedFormulaResultType == CellType.String)
                    {
                        return cell.StringCellValue.ToUpper() == "TRUE";
                    }
                }
                else
                {
                    return cell.StringCellValue.ToUpper() == "TRUE";
                }
            }
            return false;
        }

        /// <summary>
        /// Reads an optional number. foundColumn tells a missing column apart from an empty cell,
        /// and both return null; text cells are parsed with double.Parse, which throws on text that
        /// is not a number.
        /// </summary>
        public static double? GetCellDoubleNullValue(IRow row, string columnName, out bool foundColumn)
        {
            foundColumn = false;
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) return null;

            foundColumn = true;
            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue;
                }
                else if (cell.CellType == CellType.String)
                {
                    return double.Parse(cell.StringCellValue);
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Numeric)
                    {
                        return cell.NumericCellValue;
                    }
                    else if (cell.CachedFormulaResultType == CellType.String)
                    {
                        return double.Parse(cell.StringCellValue);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Like the nullable reader, but a missing column throws and an absent or non-numeric cell
        /// gives -1.
        /// </summary>
        public static double GetCellDoubleValue(IRow row, string columnName)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column");

            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue;
                }
                else if (cell.CellType == CellType.String)
                {
                    return double.Parse(cell.StringCellValue);
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Numeric)
                    {
                        return cell.NumericCellValue;
                    }
                    else if (cell.CachedFormulaResultType == CellType.String)
                    {
                        return double.Parse(cell.StringCellValue);
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Reads an integer and returns defaultVal when the cell is absent, of another type, or
        /// fails to parse; only a missing column throws, because the lookup sits outside the try.
        /// </summary>
        public static int GetCellIntValue(IRow row, string columnName, int defaultVal)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) throw new Exception("Invalid Column");

            ICell cell = row.GetCell(cellIndex);
            try
            {
                if (cell != null)
                {
                    if (cell.CellType == CellType.Numeric)
                    {
                        // Convert.ToInt32 rounds to the nearest integer with halves going to even,
                        // so 2.5 gives 2 and 3.5 gives 4.
                        return Convert.ToInt32(cell.NumericCellValue);
                    }
                    else if (cell.CellType == CellType.String)
                    {
                        return int.Parse(cell.StringCellValue);
                    }
                    else if (cell.CellType == CellType.Formula)
                    {
                        if (cell.CachedFormulaResultType == CellType.Numeric)
                        {
                            return Convert.ToInt32(cell.NumericCellValue);
                        }
                        else if (cell.CachedFormulaResultType == CellType.String)
                        {
                            return int.Parse(cell.StringCellValue);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return defaultVal;
        }

        /// <summary>
        /// Prefers the current column name and falls back to an older one. returnmissing applies
        /// only to the fallback, so with neither column present it gives null or throws.
        /// </summary>
        public static string GetCellValue(IRow row, string columnName, string oldColumnName, bool returnmissing=false)
        {
            int newcolIndex = GetCellColumn(row.Sheet, columnName);
            if (newcolIndex >= 0)
            {
                return GetCellValue(row, columnName);
            }
            else
                return GetCellValue(row, oldColumnName, returnmissing);
        }

        /// <summary>
        /// Reads a cell as trimmed text by header name. A missing column throws with the sheet name
        /// in the message unless returnmissing is set, and an absent cell gives "".
        /// </summary>
        public static string GetCellValue(IRow row, string columnName, bool returnmissing=false)
        {
            int cellIndex = GetCellColumn(row.Sheet, columnName);
            if (cellIndex < 0) {
                if(returnmissing)
                    return null;
                throw new Exception("Missing Column: " + columnName + " on sheet " + row.Sheet.SheetName);
            }

            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue.ToString();
                }
                else if (cell.CellType == CellType.Boolean)
                {
                    return cell.BooleanCellValue.ToString();
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Numeric)
                    {
                        return cell.NumericCellValue.ToString();
                    }
                    else if (cell.CachedFormulaResultType == CellType.Boolean)
                    {
                        return cell.BooleanCellValue.ToString();
                    }
                    else
                    {
                        return cell.StringCellValue.Trim();
                    }
                }
                else
                {
                    return cell.StringCellValue.Trim();
                }
            }
            else return "";
        }


        /// <summary>
        /// Sheet-level nullable reader: a missing row or cell gives null rather than false, and
        /// only TRUE in any case is true for text.
        /// </summary>
        public static bool? GetCellBoolValue(ISheet sheet, int rowIndex, string columnName, bool returnmissing = false)
        {
 
            int cellIndex = GetCellColumn(sheet, columnName);
            if (cellIndex < 0) {
                if (returnmissing) return null;
                throw new Exception("Invalid Column");
            }

            IRow row = sheet.GetRow(rowIndex);
            if (row == null) return null;
            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Boolean)
                {
                    return cell.BooleanCellValue;
                }
                else if (cell.CellType == CellType.Formula)
                {
                    if (cell.CachedFormulaResultType == CellType.Boolean)
                    {
                        return cell.BooleanCellValue;
                    }
                    else if (cell.CachedFormulaResultType == CellType.String)
                    {
                        return cell.StringCellValue.ToUpper() == "TRUE";
                    }
                }
                else
                {
                    return cell.StringCellValue.ToUpper() == "TRUE";
                }
            }
            return null;
        }
        

 
        /// <summary>
        /// Finds a column by exact, case-sensitive match against header text in row 0 and returns
        /// the first match, or -1. Example: "Table Name" does not match a header of "table name".
        /// </summary>
        public static int GetCellColumn(ISheet sheet, string columnName)
        {
            IRow r = sheet.GetRow(0);
            for (int i = 0; i < r.LastCellNum; i++)
            {
                if (r.GetCell(i) != null)
                {
                    if (r.GetCell(i).StringCellValue.ToString() == columnName.ToString())
                    {
                        return i;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Reads by the current column name if present, otherwise by the older name, which throws
        /// InvalidColumnException when it is also absent.
        /// </summary>
        public static string GetCellValue(ISheet sheet, int rowIndex, string columnName, string oldColumnName)
        {
            int newcolIndex = GetCellColumn(sheet, columnName);
            if (newcolIndex >= 0)
            {
                return GetCellValue(sheet, rowIndex, columnName);
            }
            else
                return GetCellValue(sheet, rowIndex, oldColumnName);
        }


        /// <summary>
        /// Reads by the current column name if present, otherwise by a fixed column index; the trim
        /// flag only reaches the index path, so text from the named path is not trimmed.
        /// </summary>
        public static string GetCellValue(ISheet sheet, int rowIndex, string columnName, int oldColumnIndex, bool trim = false)
        {
            int newcolIndex = GetCellColumn(sheet, columnName);
            if (newcolIndex >= 0)
            {
                return GetCellValue(sheet, rowIndex, columnName);
            }
            else
                return GetCellValue(sheet, rowIndex, oldColumnIndex, trim);
        }
        
        /// <summary>
        /// Formats precision/scale text for a field type. Example: "10,2" as DOUBLE gives "10,2",
        /// "10" as LONG INTEGER gives "10", "10,2" as SHORT INTEGER drops the scale and gives "10",
        /// and any other type or bad input gives "".
        /// </summary>
        public static string FormatPrecisionScale(string val, string fieldtype)
        {
            int precision;
            int scale;
            if (GetPrecisionScale(val, fieldtype, out precision, out scale))
            {
                if (fieldtype.ToUpper() == "LONG INTEGER" || fieldtype.ToUpper() == "SHORT INTEGER")
                {
                    return precision.ToString();
                }
                if (fieldtype.ToUpper() == "DOUBLE" || fieldtype.ToUpper() == "FLOAT")
                {
                    return string.Format("{0},{1}", precision, scale);
                }
            }            
            return "";
        }
        /// <summary>
        /// Parses "precision" or "precision,scale" for integer and floating types only, with the
        /// type name compared in any case. Example: "10,2" gives 10 and 2; "10" gives 10 and 0;
        /// "10,2,1" or "abc" return false. On a false result the out values are not meaningful,
        /// since precision may already be set.
        /// </summary>
        public static bool GetPrecisionScale(string val, string fieldType, out int precision, out int scale)
        {
            precision = 0;
            scale = 0;
            if (!(fieldType.ToUpper() == "LONG INTEGER" || fieldType.ToUpper() == "SHORT INTEGER" || fieldType.ToUpper() == "DOUBLE" || fieldType.ToUpper() == "FLOAT"))
            {
                return false;
            }
            if (val == null) return false;
            var valspl = val.Split(new char[] { ',' });
            // Split always yields at least one part, so in practice only more than two parts is
            // rejected here; an empty string gives one empty part, which then fails to parse.
            if (valspl.Length < 1 || valspl.Length > 2) return false;
            if (!int.TryParse(valspl[0], out precision)) return false;
            if (valspl.Length >= 2)
            {
                if (!int.TryParse(valspl[1], out scale)) return false;
            }
            return true;
        }

    }
}
