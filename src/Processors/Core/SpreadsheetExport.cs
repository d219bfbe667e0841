/*
 * Builds a workbook with one sheet per part of the database model and saves it into the project's
 * output folder. Each sheet is created from its schema and filled by its paired export method.
 * Later passes add validations to every sheet that got a header row, then bold those headers, add
 * filters and size the columns. Output mode writes everything; any other mode passes deltasOnly so
 * each export writes only differences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.SSSchema;
using SelviTix.Modeler.Core.Utilities;

namespace SelviTix.Modeler.Core.Processors.Core
{
    /// <summary>
    /// Writes the data-model workbook that DataModsReader and DataDomainModsReader read back: the
    /// whole database in Output mode, only what differs in a compare mode.
    /// </summary>
    internal class SpreadsheetExport : BaseOutputProcessor
    {
        public SpreadsheetExport()
        {
            _description = @"Data model spreadsheet of the database, or of its differences in a compare mode";
            _name = @"Data Model Spreadsheet";
            _priority = 1;
        }

        public override bool RequiresArcFM => false;

        public override OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // The .xls extension makes NPOIHelper.CreateWorkbook build an Excel 97-2003 workbook,
            // and colours then go through its palette.
            string fullPath = Path.Combine(project.OutputFolder, "Data Model " + project.Name + ".xls");
            // deltasOnly is true in all four compare and update modes, for database and
            // spreadsheet sources alike.
            bool deltasOnly = environment.Mode != ApplicationMode.Output;
            // Each export decides from this flag whether to write ArcFM-specific content.
            bool arcFM = environment.SupportsArcFM;

            IWorkbook workbook = NPOIHelper.CreateWorkbook(fullPath);
            NPOIHelper.SetAuthor(workbook);

            // Sheets in the order of the summary, each written by its own Utils.Export* method.
            var sheets = new List<KeyValuePair<SSBaseSchema, Action<DBRep, GDMEnvironment, GDMProject, ISheet, bool, bool>>>
            {
                Sheet(new SSInfo(), Utils.ExportInfo),
                Sheet(new SSSummary(), Utils.ExportSummary),
                Sheet(new SSErrors(), Utils.ExportErrors),
                Sheet(new SSSRs(), Utils.ExportSRs),
                Sheet(new SSFeatureDatasets(), Utils.ExportFDS),
                Sheet(new SSTables(), Utils.ExportTables),
                Sheet(new SSFields(), Utils.ExportFields),
                Sheet(new SSDomains(), Utils.ExportDomains),
                Sheet(new SSDomainValues(), Utils.ExportDomainValues),
                Sheet(new SSRelClasses(), Utils.ExportRelClasses),
                Sheet(new SSAnnos(), Utils.ExportAnno),
                Sheet(new SSAnnoClasses(), Utils.ExportAnnoClasses),
                Sheet(new SSTableSubtypes(), Utils.ExportTableSubtypes),
                Sheet(new SSFieldSubtypes(), Utils.ExportFieldSubtypes),
                Sheet(new SSJunctionRules(), Utils.ExportJunctionRules),
                Sheet(new SSEdgeRules(), Utils.ExportEdgeRules),
                Sheet(new SSModelNames(), Utils.ExportModelNames),
                Sheet(new SSFieldModelNames(), Utils.ExportFieldModelNames),
                Sheet(new SSTablePrograms(), Utils.ExportTablePrograms),
                Sheet(new SSFieldPrograms(), Utils.ExportFieldPrograms),
                Sheet(new SSIndexes(), Utils.ExportIndexes),
            };

            // Only sheets that CreateSheet reports as having a header row get validation and
            // formatting later; the others are left as their export wrote them.
            var withHeader = new List<SSBaseSchema>();
            foreach (var sheet in sheets)
            {
                ISheet worksheet = Utils.CreateSheet(workbook, sheet.Key, out bool hasHeader, environment.Settings);
                // Every export gets the same six arguments, so sheets are added or reordered by
                // editing the list alone.
                sheet.Value(dbRep, environment, project, worksheet, deltasOnly, arcFM);
                if (hasHeader) withHeader.Add(sheet.Key);
            }

            // Validations refer to other sheets, so they are added once every sheet is written.
            foreach (var schema in withHeader)
                Utils.AddValidation(workbook, schema, environment.Settings);

            // Formatting comes last, so column widths are measured on the finished data.
            foreach (var schema in withHeader)
            {
                ISheet worksheet = workbook.GetSheet(schema.SheetName);
                Utils.MakeHeaderBold(worksheet);
                Utils.SetAutoFilter(worksheet);
                Utils.AutosizeColumns(worksheet);
            }

            // The file goes to the path the result reports, so Program prints the place where it
            // was written.
            SpreadsheetUtils.SaveWorkbook(workbook, fullPath);

            OutputProcessorResult result = new OutputProcessorResult();
            result.Result = ProcessorResult.Success;
            result.OutputFiles = new List<OutputFile>(new OutputFile[] { new OutputFile() { Name = "Data Model Spreadsheet", Path = fullPath } });
            return result;
        }

        /// <summary>
        /// Pairs a schema with its export method, so the list above needs no repeated type
        /// arguments.
        /// </summary>
        private static KeyValuePair<SSBaseSchema, Action<DBRep, GDMEnvironment, GDMProject, ISheet, bool, bool>> Sheet(
            SSBaseSchema schema, Action<DBRep, GDMEnvironment, GDMProject, ISheet, bool, bool> export)
        {
            return new KeyValuePair<SSBaseSchema, Action<DBRep, GDMEnvironment, GDMProject, ISheet, bool, bool>>(schema, export);
        }

        /// <summary>
        /// All three flags are true, so Program runs this processor in each of the five modes.
        /// </summary>
        public override bool SupportsBaseline => true;

        public override bool SupportsDBCompare => true;

        public override bool SupportsSSCompare => true;
    }
}
