/*
 * Produces complete HTML pages on disk from a database representation. WriteContent builds the
 * html, head and body skeleton through HtmlTextWriterHelper, where each using block around a
 * returned HtmlTag closes its element on exit. It hands the head and body to a pluggable
 * IDocumentContentWriter such as DomainsPageWriter. DomainsPageWriter renders one DomainWriter box
 * per domain in name order, reusing a single DomainWriter so its letter marker carries from one
 * domain to the next. Extensions supplies the attribute pairs and the empty paragraph spacers the
 * writers use.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    class DocumentWriter
    {
        private static bool UseDebugFile = false;
        /// <summary>
        /// Renders into an in-memory StringWriter and writes the whole text to file only after the
        /// html element has closed, replacing any existing file. If a content writer throws, the
        /// write is never reached and no file is written.
        /// </summary>
        public static void WriteContent(string file, GDMProject project, DBRep db ,  bool supportsArcFM, IDocumentContentWriter contentWriter, string title)
        {
            var sr = new StringWriter();
            using (var hw = new HtmlTextWriterHelper(sr))
            {
                using (hw.RenderBeginTag(HtmlTextWriterTag.Html))
                {
                    using (hw.RenderBeginTag(HtmlTextWriterTag.Head))
                    {
                        using (hw.RenderBeginTag(HtmlTextWriterTag.Title))
                        {
                            hw.Write(title);
                        }
                        string cssFile = "./css/main.css";
                        if (UseDebugFile) cssFile = "file:///C:/Projects/Src/Modeler/SelviTix.Modeler.Core/Resources/main.css";
                        // The link element gets its attributes through RenderTag and is closed at
                        // once by the empty using block, giving a stylesheet link inside the head.
                        using (hw.RenderTag(HtmlTextWriterTag.Link, HtmlTextWriterAttribute.Href.With(cssFile), HtmlTextWriterAttribute.Rel.With("stylesheet"))) { }
                        // Content writers may add further head elements after the stylesheet link;
                        // both page writers shown here add nothing.
                        contentWriter.WriteHeader(project, hw);
                    }



                    using (hw.RenderBeginTag(HtmlTextWriterTag.Body))
                    {
                        contentWriter.WriteContent(project, hw, db, supportsArcFM);
                    }
                }
                // Runs inside the helper's using block, so it happens before Dispose checks that
                // every opened tag was closed.
                System.IO.File.WriteAllText(file, sr.ToString());
            }




        }
    }
    class DomainsPageWriter : IDocumentContentWriter
    {

        /// <summary>
        /// Writes a heading, then letter links built from the domain names, then each domain in
        /// ascending name order, with an empty paragraph after each one.
        /// </summary>
        public void WriteContent(GDMProject project, HtmlTextWriterHelper writer, DBRep db, bool supportsArcFM)
        {

            using (writer.RenderTag(HtmlTextWriterTag.H2, HtmlTextWriterAttribute.Id.With("domains"))) { writer.Write("Domains"); }
            HTMLUtils.RenderAlphaLinks(writer, db.Domains.Select(w => w.Name), "domain");
            // One writer serves all domains, so its letter marker persists from one domain to the
            // next.
            var domainWriter = new DomainWriter();
            foreach (var domain in db.Domains.OrderBy(w => w.Name))
            {
                domainWriter.AddDomain(writer,db , supportsArcFM, domain);
                writer.P();
            }

        }

        public void WriteHeader(GDMProject project, HtmlTextWriterHelper writer)
        {
           
        }
    }
    class DomainWriter
    {
        /// <summary>
        /// Passed by ref to CreateAlphaReferences on each call, so whatever that helper stores here
        /// carries over to the next domain written by this instance.
        /// </summary>
        private char _lastLetter = '\n';
        public void AddDomain(HtmlTextWriterHelper writer, DBRep db,  bool supportsArcFM, DomainRep domain)
        {
            HTMLUtils.CreateAlphaReferences(writer, "domain", domain.Name, ref _lastLetter);
            using (writer.RenderTag(HtmlTextWriterTag.Div , HtmlTextWriterAttribute.Id.With(HTMLUtils.CreateID("domain", domain.Name))))
            {
                using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box")))
                {
                    using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box-header")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div))
                        {
                            // Example: the name Material with the description Pipe material gives
                            // the heading Material (Pipe material). The text is HTML-encoded
                            // before it is written.
                            string title = domain.Name;
                            if (!String.IsNullOrEmpty(domain.Description.Value))
                            {
                                title = title + " (" + domain.Description.Value + ")";
                            }
                            writer.Write(HttpUtility.HtmlEncode(title));
                        }
                    }
                }
                
                // The body box appears only when LongDescription is non-empty, and it shows the
                // prefix Type: followed by that text.
                if(!String.IsNullOrEmpty(domain.LongDescription))
                {
                    using (writer.RenderTag(HtmlTextWriterTag.Div, HtmlTextWriterAttribute.Class.With("title-box-body")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div))
                        {
                            writer.Write(HttpUtility.HtmlEncode(String.Format("Type: {0}", domain.LongDescription)));
                        }
                    }
                }


                // Queues the class for the next tag opened, so a new domain marks its table as
                // added.
                if (domain.IsNew) writer.AddAttribute(HtmlTextWriterAttribute.Class, "added");
                using (writer.RenderTag(HtmlTextWriterTag.Table))
                {

                    
                    HTMLUtils.AddColumn(writer, "x3");
                    HTMLUtils.AddColumn(writer, "x3");

                    HTMLUtils.AddMetadataColDefs(writer);
                    using (writer.RenderTag(HtmlTextWriterTag.Tr, HtmlTextWriterAttribute.Class.With("header")))
                    {
                        HTMLUtils.AddHeader(writer, "Value");
                        HTMLUtils.AddHeader(writer, "Description");
                        HTMLUtils.AddMetadataHeaders(writer);
                    }
                    // Each value row gets at most one class. Added takes precedence, so a value
                    // that is both new and deleted is shown as added.
                    foreach (var value in domain.Values)
                    {
                        if (value.IsNew)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "added");
                        }
                        else if (value.IsDeletedAnyWay)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "deleted");
                        }

                        using (writer.RenderTag(HtmlTextWriterTag.Tr))
                        {
                            HTMLUtils.AddValue(writer, value.Value, false);
                            // Only the description cell receives the changed flag, and never on a
                            // deleted row.
                            HTMLUtils.AddValue(writer, value.Description.Value, value.Description.Changed && !value.IsDeletedAnyWay);
                            HTMLUtils.AddMetadataFields(writer, value);
                           
                        }
                    }
                }
            }
        }
    }

    static class Extensions
    {
        /// <summary>
        /// Pairs an attribute with its value for the params list of RenderTag.
        /// </summary>
        public static KeyValuePair<HtmlTextWriterAttribute, string> With(this HtmlTextWriterAttribute attrName, string value)
        {
            return new KeyValuePair<HtmlTextWriterAttribute, string>(attrName, value);
        }

        /// <summary>
        /// Emits an empty p element, used as a spacer between boxes.
        /// </summary>
        public static void P(this HtmlTextWriterHelper helper)
        {
            using (helper.RenderTag(HtmlTextWriterTag.P)) { }

        }
    }
}
