/*
 * Wraps HtmlTextWriter so that each opened element is returned as an HtmlTag, to be closed by a
 * using block. Attributes queued by AddAttribute or passed to RenderTag attach to the next tag
 * opened. PassThroughHtmlTextWriter only forwards AddAttribute to its base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    class PassThroughHtmlTextWriter:HtmlTextWriter
    {
        public PassThroughHtmlTextWriter(TextWriter textWriter):base(textWriter)
        {

        }
        public override void AddAttribute(HtmlTextWriterAttribute key, string value)
        {
            base.AddAttribute(key, value);
            
        }
    }


    class HtmlTextWriterHelper : IDisposable
    {
        private HtmlTextWriter _textWriter;

        public HtmlTextWriterHelper(TextWriter textWriter)
        {
            _textWriter = new HtmlTextWriter(textWriter);
        }
        
        public HtmlTag RenderBeginTag(HtmlTextWriterTag tagKey)
        {
            _textWriter.RenderBeginTag(tagKey);
            return new HtmlTag(_textWriter);
        }

        /// <summary>
        /// Attributes must be added before RenderBeginTag, because HtmlTextWriter applies its
        /// pending attributes to the next begin tag and then clears them.
        /// </summary>
        public HtmlTag RenderTag(HtmlTextWriterTag tagKey, params KeyValuePair<HtmlTextWriterAttribute, string>[] attributes)
        {
            foreach (var attr in attributes)
            {
                _textWriter.AddAttribute(attr.Key, attr.Value);
            }
            _textWriter.RenderBeginTag(tagKey);
            return new HtmlTag(_textWriter);
        }

        public HtmlTag RenderTag(string tagKey, params KeyValuePair<HtmlTextWriterAttribute, string>[] attributes)
        {
            foreach (var attr in attributes)
            {
                _textWriter.AddAttribute(attr.Key, attr.Value);
            }
            _textWriter.RenderBeginTag(tagKey);
            return new HtmlTag(_textWriter);
        }

        public void AddAttribute(HtmlTextWriterAttribute key, string value)
        {
            _textWriter.AddAttribute(key, value);
        }


        public void Write(string value)
        {
            _textWriter.Write(value);
        }

        public void Write(char value)
        {
            _textWriter.Write(value);
        }
        /// <summary>
        /// Throws when the shared HtmlTag counter is not zero, after the inner writer has been
        /// disposed. Any tag left unclosed anywhere in the run therefore surfaces here.
        /// </summary>
        public void Dispose()
        {
            _textWriter.Dispose();
            if (HtmlTag._nestedCounter != 0) throw new Exception("Inconsistent tag count");
        }

    }
}
