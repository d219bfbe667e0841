/*
 * Wraps the ArcFM properties report as a processor that Program can list and run. It names an .xls
 * file after the project, has the generator write it, and returns that one file as a success.
 * Because it requires ArcFM and supports only Output mode, Program refuses to run it without
 * --arcfm or in any compare mode.
 */
using System.Collections.Generic;
using System.IO;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Processors.Core
{
    /// <summary>
    /// Writes the ArcFM properties workbook of ArcFMReportGenerator into the output folder.
    /// </summary>
    internal class ArcFMReport : BaseOutputProcessor
    {
        public ArcFMReport()
        {
            _description = @"Report of the ArcFM properties and model names of each table";
            _name = @"ArcFM Report";
        }

        /// <summary>
        /// Program.Run checks this and fails before opening any database unless --arcfm was given.
        /// </summary>
        public override bool RequiresArcFM => true;

        public override OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // For a project named Main the file is "ArcFM Report Main.xls" in the project's output
            // folder; an existing file of that name is written over only if the generator does so.
            string fullPath = Path.Combine(project.OutputFolder, "ArcFM Report " + project.Name + ".xls");

            // The last argument is true in any mode other than Output, though Program only runs
            // this in Output.
            ArcFMReportGenerator.Process(dbRep, fullPath, environment.Logger, environment.Mode != ApplicationMode.Output);

            OutputProcessorResult oResult = new OutputProcessorResult();
            oResult.Result = ProcessorResult.Success;
            oResult.OutputFiles = new List<OutputFile>(new OutputFile[] { new OutputFile() { Name = "ArcFM Report", Path = fullPath } });
            return oResult;
        }

        // The generator writes every table whatever deltasOnly says, so it has no compare output.
        public override bool SupportsBaseline => true;

        /// <summary>
        /// With both compare flags false, Program.SupportsMode refuses every mode except Output.
        /// </summary>
        public override bool SupportsDBCompare => false;

        public override bool SupportsSSCompare => false;
    }
}
