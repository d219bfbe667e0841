/*
 * Helpers that write HTML report pages through HtmlTextWriterHelper: table columns, headers, cells
 * with in-page or cross-page links, and an A to Z index. Link targets come from CreateID, and the
 * A to Z links use the same prefix-letter form that CreateAlphaReferences assigns as ids.
 * Attributes are queued with AddAttribute before the tag they belong to. Each AddAttribute must
 * therefore be followed by the intended RenderTag or RenderBeginTag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.HTML
{
    internal class HTMLUtils
    {
        /// <summary>
        /// Tags only the first name of each initial letter, so names must arrive sorted and the
        /// caller must pass the same lastLetter across calls. For prefix "tbl" and the names Alpha,
        /// apple and Beta, the ids are tbl-A, none, then tbl-B.
        /// </summary>
        public static void CreateAlphaReferences(HtmlTextWriterHelper writer, string prefix, string name, ref char lastLetter)
        {
            char firstChar = name.ToUpper()[0];
            if (firstChar != lastLetter)
            {
                // The id attaches to whatever tag the caller renders next.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, $"{prefix}-{firstChar}");
                lastLetter = firstChar;
            }
        }
        public static void NewLine(HtmlTextWriterHelper writer)
        {
            using (writer.RenderBeginTag(HtmlTextWriterTag.Br))
            { }
        }
        public static void AddColumn(HtmlTextWriterHelper writer, string className)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
            using (writer.RenderBeginTag(HtmlTextWriterTag.Col))
            { }
        }

        public static void AddHeader(HtmlTextWriterHelper writer, string value, params KeyValuePair<HtmlTextWriterAttribute, string>[] attributes)
        {
            using (writer.RenderTag(HtmlTextWriterTag.Th, attributes))
            { writer.Write(value); }
        }
        /// <summary>
        /// Builds one "subtype: value" line per table subtype from the first matching field subtype
        /// entry. Each table subtype needs a matching entry, or First throws.
        /// </summary>
        public static string GenerateSubtypeTooltip<TResult>(TableRep table, FieldRep field, Func<FieldSubtypeRep, TResult> selector)
        {
            List<string> subStrings = new List<string>();
            foreach (TableSubtypeRep tableSubtype in table.Subtypes)
            {
                string subtypeName = tableSubtype.Description.Value;
                IEnumerable<TResult> subtypeValues = field.SubtypeProperties.Where(w => w.SubtypeCode == tableSubtype.SubtypeCode).Select(selector);
                string subtypeValue = subtypeValues.First().ToString();
                subStrings.Add($"{subtypeName}: {subtypeValue}");
            }

            return String.Join(Environment.NewLine, subStrings.ToArray());
        }
        /// <summary>
        /// Column definitions, headers and metadata cells are written in the same three-item order
        /// so that they line up.
        /// </summary>
        public static void AddMetadataColDefs(HtmlTextWriterHelper writer)
        {
            AddColumn(writer, "x3");
            AddColumn(writer, "x1");
            AddColumn(writer, "x3");
        }
        public static void AddMetadataHeaders(HtmlTextWriterHelper writer)
        {
            AddHeader(writer, "Field Description");
            AddHeader(writer, "Change Version");
            AddHeader(writer, "Change Reason");
        }
        public static void AddMetadataFields<T>(HtmlTextWriterHelper writer, MetadataRep<T> rep)
        {
            AddValue(writer, rep.LongDescription, false);
            AddValue(writer, rep.VersionChanged, false);
            AddValue(writer, rep.ChangeSource, false);
        }

        /// <summary>
        /// The value must be non-null. Prefix "tbl" with "My Table/Name" gives "tbl-mytable_name",
        /// and an empty prefix gives no leading dash.
        /// </summary>
        public static string CreateID(string linkprefix, string value)
        {

            string thePrefix = "";
            if (!String.IsNullOrEmpty(linkprefix)) thePrefix = linkprefix + "-";
            return thePrefix + value.Replace('/', '_').Replace(" ", "").ToLower();

        }

        /// <summary>
        /// With an empty linkPage the href is only a fragment, so the link points within the
        /// current page.
        /// </summary>
        public static void AddValue(HtmlTextWriterHelper writer, string value, bool changed, bool link = false, string linkPage = "", string linkprefix = "", string postLinkValue = "", string postLinkValueTooltip = "")
        {
            if (changed) writer.AddAttribute(HtmlTextWriterAttribute.Class, "changed");
            using (writer.RenderTag(HtmlTextWriterTag.Td))
            {
                if (link)
                {
                    string page = "";
                    if (!String.IsNullOrEmpty(linkPage)) page = linkPage + ".html";
                    using (writer.RenderTag(HtmlTextWriterTag.A, HtmlTextWriterAttribute.Href.With(page + "#" + CreateID(linkprefix, value))))
                    { writer.Write(HttpUtility.HtmlEncode(value)); }
                }
                else writer.Write(HttpUtility.HtmlEncode(value));

                // The post-link text is written without HTML encoding, inside a span whose title
                // holds the tooltip.
                if (!String.IsNullOrEmpty(postLinkValue))
                {
                    using (writer.RenderTag(HtmlTextWriterTag.Span, HtmlTextWriterAttribute.Title.With(postLinkValueTooltip)))
                    { writer.Write(postLinkValue); }
                }
            }
        }
        /// <summary>
        /// Cell whose text is always a link. Unlike the other overload, the text is written without
        /// HTML encoding.
        /// </summary>
        public static void AddValue(HtmlTextWriterHelper writer, string value, bool changed, bool added, bool deleted, string linkPage, string linkprefix)
        {
            if (changed) writer.AddAttribute(HtmlTextWriterAttribute.Class, "changed");
            if (added) writer.AddAttribute(HtmlTextWriterAttribute.Class, "added");
            if (deleted) writer.AddAttribute(HtmlTextWriterAttribute.Class, "deleted");
            using (writer.RenderTag(HtmlTextWriterTag.Td))
            {
                string page = "";
                if (!String.IsNullOrEmpty(linkPage)) page = linkPage + ".html";
                using (writer.RenderTag(HtmlTextWriterTag.A, HtmlTextWriterAttribute.Href.With(page + "#" + CreateID(linkprefix, value))))
                { writer.Write(value); }
            }
        }

        public static void RenderAlphaLinks(HtmlTextWriterHelper writer, IEnumerable<string> names, string idprefix)
        {
            // Only the distinct uppercase initials are kept, so each name must be non-empty.
            IOrderedEnumerable<char> caps = names.Select(w => w.ToUpper()[0]).Distinct().OrderBy(w => w);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "alphalinks");
            using (writer.RenderBeginTag(HtmlTextWriterTag.P))
            {
                // Codes 65 to 90 are the letters A to Z, so initials outside that range get no
                // link. Letters that have names link to the matching prefix-letter id; the rest
                // are plain text.
                for (int i = 65; i <= 90; i++)
                {
                    if (caps.Contains((char)i))
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, "#" + idprefix + "-" + ((char)i).ToString());
                        using (writer.RenderBeginTag(HtmlTextWriterTag.A))
                        { writer.Write((char)i); }
                    }
                    else
                    {
                        using (writer.RenderBeginTag(HtmlTextWriterTag.Span))
                        { writer.Write((char)i); }
                    }
                    using (writer.RenderBeginTag(HtmlTextWriterTag.Span))
                    { writer.Write(" "); }
                }
            }
        }

        /// <summary>
        /// Resources are looked up in a folder named resources beside the executing assembly.
        /// </summary>
        public static string GetResourcePath(string resource)
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(Path.Combine(dir, "resources"), resource);
        }

        /// <summary>
        /// Only text, global id and guid types show a length, compared case-insensitively. Any
        /// other type yields an empty string.
        /// </summary>
        public static string GetLength(FieldRep fieldRep)
        {
            if(fieldRep.Type.Value.ToUpper() == "TEXT" || 
                fieldRep.Type.Value.ToUpper() == "GLOBAL ID" ||
                fieldRep.Type.Value.ToUpper() == "GUID")
            {
                return fieldRep.Length.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Lays names out three per row, so seven items give rows of three, three and one. Items
        /// are removed from the list as their rows are rendered, so the caller's list is empty
        /// afterwards.
        /// </summary>
        public static void AddXColList(HtmlTextWriterHelper writer, List<SimpleRep> values, string linkPage, string linkPrefix)
        {
            int numX = 3;

            using (writer.RenderTag(HtmlTextWriterTag.Table))
            {
                for (int i = 0; i < numX; i++)
                {
                    AddColumn(writer, "x3x");
                }

                bool makeLinks = linkPage != null;

                while (values.Count > 0)
                {
                    IEnumerable<SimpleRep> nextX = values.Take(numX);
                    using (writer.RenderTag(HtmlTextWriterTag.Tr))
                    {
                        foreach (SimpleRep x in nextX)
                        {
                            AddValue(writer, x.Name, false, x.IsNew, x.IsDeleted, linkPage, linkPrefix);
                        }
                    }
                    values.RemoveAll(w => nextX.Contains(w));
                }
            }
        }
    }
}
