/*
 * Renders the index page body: an empty heading that only carries the id "feature-datasets", then
 * a "project-info" div holding two title boxes. The first box shows the project name, type and
 * description, and the second lists the feature datasets. The project box reads GetProjectInfo
 * once and falls back to the database connection path when that returns null. The dataset box
 * sorts the datasets by name, appends a "Root Folder" entry and hands the list to
 * HTMLUtils.AddXColList. WriteHeader adds nothing to the page header.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    internal class IndexPageWriter : IDocumentContentWriter
    {
        public void WriteContent(GDMProject project, HtmlTextWriterHelper writer, Representations.DBRep db, bool supportsArcFM)
        {
            
            
            // The using block is empty, so this emits a bare H2 whose only purpose is its id.
            using (writer.RenderTag(HtmlTextWriterTag.H2, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Id, "feature-datasets"))) { }

            using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Id, "project-info")))
            {
                using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute,string>( HtmlTextWriterAttribute.Class,"title-box")))
                {

                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-header")))
                    {
                        // The project name is HTML-encoded, so markup characters in it appear as
                        // text rather than being parsed.
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write(HttpUtility.HtmlEncode($"Project {project.Name}"));
                    }
                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-body")))
                    {
                        // If GetProjectInfo returns null, type stays empty and the description
                        // becomes the connection path, so the box reads "Type: " with nothing
                        // after it, then the path.
                        var projInf = project.GetProjectInfo();
                        var type = "";
                        var description = project.DatabaseConnectionPath;
                        if (projInf != null)
                        {
                            type = projInf.Type;
                            description = projInf.Description;
                        }
                        // Both lines are encoded because type and description come from project
                        // data, not from literals.
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write(HttpUtility.HtmlEncode($"Type: {type}"));
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write(HttpUtility.HtmlEncode($"Description: {description}"));
                    }
                }
                // An empty paragraph that only separates the two title boxes.
                using (writer.RenderTag(HtmlTextWriterTag.P)) { }
                using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box")))
                {

                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-header")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write($"Feature Datasets");
                    }
                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-body")))
                    {
                        // Sorting happens before "Root Folder" is added, so that entry always
                        // comes last, whatever its name would sort to.
                        var featureDatasets = db.FeatureDatasets.OrderBy(w => w.Name).Select(w => w.GetSimpleRep()).ToList();
                        featureDatasets.Add(new Framework.SimpleRep
                        {
                            Name = "Root Folder",
                            IsNew = false,
                            IsDeleted = false
                        });
                        HTMLUtils.AddXColList(writer, featureDatasets, "fds", "fds");

                    }
                }
            }
        }



        /// <summary>
        /// Nothing is written to the header for this page.
        /// </summary>
        public void WriteHeader(GDMProject project, HtmlTextWriterHelper writer)
        {

        }


    }
}
