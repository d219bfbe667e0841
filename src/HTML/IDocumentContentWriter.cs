/*
 * Contract for writers that emit an HTML document's header and content for a project, given a
 * database representation and whether ArcFM is supported.
 */
using System.Web;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.HTML
{
    interface IDocumentContentWriter
    {
        void WriteContent(GDMProject project, HtmlTextWriterHelper writer, DBRep db, bool supportsArcFM);
        void WriteHeader(GDMProject project, HtmlTextWriterHelper writer);
    }
}
