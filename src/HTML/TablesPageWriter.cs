using SelviTix.Modeler.Core.API;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    /// <summary>
    /// Tables page: groups tables by feature dataset, with alphabetical jump links at the top of
    /// each group.
    /// </summary>
    internal class TablesPageWriter : IDocumentContentWriter
    {
        public void WriteContent(GDMProject project, HtmlTextWriterHelper writer, Representations.DBRep db, bool supportsArcFM)
        {
            // get the FDs that contain tables and annotations
            var featureDatasets = db.Tables.Select(w => w.FeatureDataset.Value).Union(db.Annotations.Select(w => w.FeatureDataset.Value)).Distinct(System.StringComparer.InvariantCultureIgnoreCase);

            // Set before RenderBeginTag so the id lands on the H2 that follows.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "#tables");
            using (writer.RenderBeginTag(HtmlTextWriterTag.H2)) writer.Write("Tables");
            // Grouping and the filters below both ignore case, so tables whose dataset name
            // differs only in case from the kept spelling are listed under it.
            foreach(string fds in featureDatasets)
            {
                // write a header for the divider and navigation at the top of the page
                using (writer.RenderTag(HtmlTextWriterTag.H4, HtmlTextWriterAttribute.Id.With($"{fds}tables")))
                {
                    writer.Write(fds);
                }

                // create our one to one alpha links for returning
                HTMLUtils.RenderAlphaLinks(writer, db.Tables.Where(w => string.Equals(w.FeatureDataset.Value, fds, System.StringComparison.InvariantCultureIgnoreCase)).Select(w => w.Name), $"fds-{fds}");
                // A new writer per dataset resets the last-letter tracking, so each group starts
                // its anchors afresh.
                var tableWriter = new TableWriter();
                foreach (var table in db.Tables.Where(w => string.Equals(w.FeatureDataset.Value, fds, System.StringComparison.InvariantCultureIgnoreCase)).OrderBy(w => w.Name))
                {
                    tableWriter.AddTable(writer, db, supportsArcFM, table);

                }
                foreach (var table in db.Annotations.Where(w => string.Equals(w.FeatureDataset.Value, fds, System.StringComparison.InvariantCultureIgnoreCase)).OrderBy(w => w.Name))
                {
                    
                }

            }



        }

    public void WriteHeader(GDMProject project, HtmlTextWriterHelper writer)
        {
            
            using (writer.RenderTag(HtmlTextWriterTag.Script, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Src, @"file:///C:/Projects/LH/Modeler/SelviTix.Modeler.Core/Resources/Scripts/search.js"))) { }
        }
    }
}
