/*
 * Renders the feature dataset page: one titled box per feature dataset in the database's order,
 * then a final Root box, each listing the tables that belong to it. FeatureDatasetsPageWriter
 * drives the loop and FeatureDatasetWriter builds each box. WriteHeader adds nothing to the page
 * head.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;
using System;
using System.Linq;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    class FeatureDatasetsPageWriter : IDocumentContentWriter
    {
        
        /// <summary>
        /// The null call after the loop produces the Root box, which holds the tables whose
        /// FeatureDataset value is an empty string.
        /// </summary>
        public void WriteContent(GDMProject project, HtmlTextWriterHelper writer, DBRep db, bool supportsArcFM)
        {
            FeatureDatasetWriter fdsWriter = new FeatureDatasetWriter();
            foreach (var fds in db.FeatureDatasets)
            {
                fdsWriter.AddFDS(writer, db, supportsArcFM, fds);
                writer.P();
            }
            fdsWriter.AddFDS(writer, db, supportsArcFM, null);
        }

        public void WriteHeader(GDMProject project, HtmlTextWriterHelper writer)
        {
             
        }
    }

    class FeatureDatasetWriter
    {
        
        public void AddProjectInfo(HtmlTextWriterHelper writer, DBRep db, bool supportsArcFM, FeatureDatasetRep fds)
        {
           
        }

        /// <summary>
        /// A null fds selects tables whose FeatureDataset value is an empty string and labels the
        /// box Root. Otherwise tables are matched on the dataset's exact name, and the box id is
        /// built from that name.
        /// </summary>
        public void AddFDS(HtmlTextWriterHelper writer, DBRep db, bool supportsArcFM, FeatureDatasetRep fds)
        {
            string nameToUse = "";
            string texttoUse = "Root";
            if (fds != null)
            {
                nameToUse = fds.Name;
                texttoUse = fds.Name;
            }
            using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Id.With(HTMLUtils.CreateID("fds", texttoUse))))
            {
                using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box")))
                {
                    using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box-header")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div))
                        {
                            if(fds != null)
                                writer.Write(String.Format("Feature Dataset: {0}", texttoUse));
                            else
                                writer.Write(String.Format("Root"));
                        }
                    }
                    using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box-body")))
                    {
                        // Matching uses plain string equality on the stored value. The results are
                        // sorted by table name and reduced to simple representations before
                        // listing.
                        var tables = db.Tables.Where(w => w.FeatureDataset.Value == nameToUse).OrderBy(w => w.Name).Select(w => w.GetSimpleRep()).ToList();
                        HTMLUtils.AddXColList(writer, tables, "tables", "table");
                        
                    }
                } 
            }
        }
    }
}
