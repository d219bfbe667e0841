/*
 * Produces a multi-page HTML report in an "HTML Report" folder under the project's output folder.
 * Process first makes sure that folder and its css subfolder exist and copies main.css into it,
 * then writes the index, feature dataset, table and domain pages in turn. Each page method pairs a
 * page writer with a file name and title and hands them to DocumentWriter.WriteContent along with
 * the project, the model and the environment's ArcFM flag. The result lists only index.html as
 * output.
 */
using SelviTix.Modeler.Core.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.HTML;
using System.Diagnostics;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;

namespace SelviTix.Modeler.Core.Processors.Core
{
    public class HTMLReportGenerator : IDAOutputProcessor , IDAProcessor
    {


        #region IOutputProcessor Members

        public string Name => "HTML Report";

        public bool RequiresArcFM => false;

        public OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            var path = Path.Combine(project.OutputFolder, "HTML Report");
            // The folder must exist before the stylesheet copy and the page writes below; creation
            // is skipped when it is already there.
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            var cssPath = Path.Combine(path, "css");
            if (!Directory.Exists(cssPath)) Directory.CreateDirectory(cssPath);
            // Overwrite is true, so a rerun replaces the stylesheet instead of failing on the
            // existing file.
            File.Copy(HTMLUtils.GetResourcePath("main.css"), Path.Combine(cssPath, "main.css"), true);

            // Pages are written in this order, each to its own file; an exception from one stops
            // the later pages from being written.
            ProcessIndex(project, dbRep, environment.SupportsArcFM, true, path);
            ProcessFeatureDatasets(project, dbRep, environment.SupportsArcFM, true, path);
            ProcessTables(project, dbRep, environment.SupportsArcFM, true, path);
            ProcessDomains(project, dbRep, environment.SupportsArcFM, true, path);



            // The result always reports Success and names only the index page, though four pages
            // are written.
            OutputProcessorResult result = new OutputProcessorResult();
            result.Result = ProcessorResult.Success;
            result.OutputFiles = new List<OutputFile>(new OutputFile[] {
                new OutputFile() {Name = "Output HTML", Path = Path.Combine(path, "index.html") }});
            return result;

        }

        private static void ProcessFeatureDatasets(GDMProject project, DBRep db, bool supportsArcFM, bool addChangeData, string outputFolder)
        {
            FeatureDatasetsPageWriter writer = new FeatureDatasetsPageWriter();

            // The page writer instance decides what the page holds; the last argument is its
            // title.
            DocumentWriter.WriteContent(Path.Combine(outputFolder, "fds.html"), project, db, supportsArcFM, writer, "Feature Datasets");
        }

        private static void ProcessIndex(GDMProject project,DBRep db, bool supportsArcFM, bool addChangeData, string outputFolder)
        {
            IndexPageWriter writer = new IndexPageWriter();

            DocumentWriter.WriteContent(Path.Combine(outputFolder, "index.html"), project, db, supportsArcFM, writer, "Index");
        }

        private static void ProcessTables(GDMProject project, DBRep db, bool supportsArcFM, bool addChangeData, string outputFolder)
        {
            TablesPageWriter writer = new TablesPageWriter();

            DocumentWriter.WriteContent(Path.Combine(outputFolder, "tables.html"), project, db, supportsArcFM, writer, "Tables");
        }

        private static void AddLink(HtmlTextWriter writer, string displayText, string link)
        {
        }


        private static void ProcessDomains(GDMProject project, DBRep db, bool supportsArcFM, bool addChangeData, string outputFolder)
        {
            DomainsPageWriter writer = new DomainsPageWriter();

            DocumentWriter.WriteContent(Path.Combine(outputFolder, "domains.html"), project, db, supportsArcFM , writer, "Domains");
        }

        public bool SupportsBaseline => true;

        public bool SupportsCompare => true;

        public bool SupportsDBCompare => true;

        public bool SupportsSSCompare => true;

        public int DisplayPriority => 3;

        public string Description => "Detailed HTML Report";

        public bool UsesArcFM => true;

        #endregion
    }
}
