/*
 * Closes an HTML element when disposed and keeps one static count of open tags across all
 * instances. Tags must be disposed in the reverse of their opening order, because RenderEndTag
 * closes the most recently opened element.
 */
using System;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    class HtmlTag : IDisposable
    {
        public static int _nestedCounter = 0;
        HtmlTextWriter _textWriter = null;


        public HtmlTag(HtmlTextWriter textWriter)
        {
            _textWriter = textWriter;
            _nestedCounter++;
        }
        public void Dispose()
        {
            _textWriter.RenderEndTag();
            _nestedCounter--;
        }
    }
}
