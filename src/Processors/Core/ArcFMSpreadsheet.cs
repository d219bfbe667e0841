/*
 * Wraps the ArcFM editor workbook as a processor that Program can list and run. Process builds a
 * .xls path from the project name, lets the generator write the workbook there, and reports that
 * one file as a success. It needs --arcfm, and Program rejects every mode other than Output for
 * it.
 */
using System.Collections.Generic;
using System.IO;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Processors.Core
{
    /// <summary>
    /// Writes the ArcFM editor workbook of ArcFMSpreadsheetGenerator into the output folder.
    /// </summary>
    internal class ArcFMSpreadsheet : BaseOutputProcessor
    {
        public ArcFMSpreadsheet()
        {
            _description = @"Workbook of the visible fields of each feature class subtype as ArcFM shows them";
            _name = @"ArcFM Spreadsheet";
        }

        /// <summary>
        /// Program refuses to run this processor unless --arcfm is on the command line.
        /// </summary>
        public override bool RequiresArcFM => true;

        public override OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // For project Main this gives "ArcFM Spreadsheet Main.xls" inside
            // project.OutputFolder, the folder Program creates before any processor runs.
            string fullPath = Path.Combine(project.OutputFolder, "ArcFM Spreadsheet " + project.Name + ".xls");

            // Unlike the report, no logger is passed, and deltasOnly is true in any mode other
            // than Output.
            ArcFMSpreadsheetGenerator.Process(dbRep, fullPath, environment.Mode != ApplicationMode.Output);

            OutputProcessorResult oResult = new OutputProcessorResult();
            oResult.Result = ProcessorResult.Success;
            oResult.OutputFiles = new List<OutputFile>(new OutputFile[] { new OutputFile() { Name = "ArcFM Spreadsheet", Path = fullPath } });
            return oResult;
        }

        // The generator writes every table whatever deltasOnly says, so it has no compare output.
        public override bool SupportsBaseline => true;

        /// <summary>
        /// Both compare flags are false, so ListProcessors shows only Output for this processor.
        /// </summary>
        public override bool SupportsDBCompare => false;

        public override bool SupportsSSCompare => false;
    }
}
