/*
 * Renders one table's section of the tables page. It first registers the table name in the
 * alphabetical navigation references, then writes a title box with the name, alias and type, plus
 * the geometry type for feature classes. It ends with a field grid. Each row shows a field's base
 * properties, taken from the subtype entry with code -1, flags changed values through
 * HTMLUtils.AddValue, and adds a dagger where some subtype overrides the base value. ArcFM columns
 * are emitted only when supportsArcFM is true. _lastLetter carries state between AddTable calls on
 * the same instance.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace SelviTix.Modeler.Core.HTML
{
    internal class TableWriter
    {
        /// <summary>
        /// Passed by ref to CreateAlphaReferences, so whatever that call leaves here is what the
        /// next AddTable call on this instance starts from. A new instance starts at '\n'.
        /// </summary>
        char _lastLetter = '\n';
        public void AddTable(HtmlTextWriterHelper writer, Representations.DBRep db, bool supportsArcFM, Representations.TableRep table)
        {
            // adding this table to the links up top
            HTMLUtils.CreateAlphaReferences(writer, $"fds-{table.FeatureDataset.Value}", table.Name, ref _lastLetter);
            // The empty paragraph acts only as a spacer before the table's div.
            using (writer.RenderTag(HtmlTextWriterTag.P)) { }
            // wrap a div around each table
            using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Id, HTMLUtils.CreateID("table", table.Name))))
            {
                
                using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box")))
                {

                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-header")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write($"{table.Name} ({table.Alias})");
                    }
                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "title-box-body")))
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write($"Type: {table.Type}");
                        // This is an exact, case-sensitive comparison, so only a type value of
                        // exactly "Feature Class" adds the geometry line.
                        if (table.Type.Value == "Feature Class")
                        {
                            using (writer.RenderTag(HtmlTextWriterTag.Div)) writer.Write($"Geometry Type: " + table.GeometryType);
                        }
                    }
                }
                // A pre-pass over every field decides whether the footnote is needed. Its checks
                // match the per-row dagger tests further down, so the footnote appears exactly
                // when at least one dagger will.
                bool differentValues = false;
                table.Fields.ForEach(f =>
                {
                    // First throws if a field has no entry with SubtypeCode -1, so every field
                    // must carry a base entry.
                    var stRep = f.SubtypeProperties.First(w => w.SubtypeCode == -1);
                    // Subtype entries with an empty domain are not counted as different. For
                    // example, with base domain "A", a subtype domain of "" is ignored but "B"
                    // counts as a difference.
                    if (f.SubtypeProperties.Exists(w => w.Domain.Value != "" && stRep.Domain.Value != w.Domain.Value)) differentValues = true;
                    if (f.SubtypeProperties.Exists(w => w.DefaultValue.Value != "" && stRep.DefaultValue.Value != w.DefaultValue.Value)) differentValues = true;
                    if (supportsArcFM)
                    {
                        // The ArcFM flags are booleans with no empty case, so any mismatch with
                        // the base entry counts.
                        if (f.SubtypeProperties.Exists(w => stRep.Editable.Value != w.Editable.Value || stRep.Visible.Value != w.Visible.Value || stRep.ClearOnCreate.Value != w.ClearOnCreate.Value || stRep.AllowNulls.Value != w.AllowNulls.Value)) differentValues = true;
                    }
                });
                using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "table-header")))
                {
                    using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "table-header-title")))
                    {
                        writer.Write("Fields");
                    }
                    if (differentValues)
                    {
                        using (writer.RenderTag(HtmlTextWriterTag.Div, new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "table-header-footnote")))
                        {
                            // The text is written raw, not encoded, so the &dagger; entity renders
                            // as the dagger symbol.
                            writer.Write($"&dagger; denotes that different values are configured at the subtype level");
                        }
                    }
                }
                // An attribute added before RenderTag goes onto the next tag rendered, here the
                // table element.
                if (table.IsNew) writer.AddAttribute(HtmlTextWriterAttribute.Class, "added");
                using (writer.RenderTag(HtmlTextWriterTag.Table))
                {
                    // The column definitions must line up with the headers and cells below. There
                    // are six base columns, four ArcFM columns when supported, then the metadata
                    // columns.
                    HTMLUtils.AddColumn(writer, "x5");
                    HTMLUtils.AddColumn(writer, "x5");
                    HTMLUtils.AddColumn(writer, "x2");
                    HTMLUtils.AddColumn(writer, "x1");
                    HTMLUtils.AddColumn(writer, "x3");

                    HTMLUtils.AddColumn(writer, "x3");
                    if (supportsArcFM)
                    {
                        HTMLUtils.AddColumn(writer, "x1");
                        HTMLUtils.AddColumn(writer, "x1");
                        HTMLUtils.AddColumn(writer, "x1");
                        HTMLUtils.AddColumn(writer, "x1");
                    }
                    
                    HTMLUtils.AddMetadataColDefs(writer);

                    // This class attribute goes onto the header Tr rendered next.
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "header");
                    using (writer.RenderTag(HtmlTextWriterTag.Tr))
                    {

                        HTMLUtils.AddHeader(writer, "Field Name");
                        HTMLUtils.AddHeader(writer, "Alias Name");
                        HTMLUtils.AddHeader(writer, "Type");
                        HTMLUtils.AddHeader(writer, "Length");
                        HTMLUtils.AddHeader(writer, "Domain");
                        HTMLUtils.AddHeader(writer, "Default Value");

                        if (supportsArcFM)
                        {
                            // The ArcFM headers share the class "arcfm-field". Their order here is
                            // Editable, Visible, Allow Nulls, Clear On Create, and the row cells
                            // use the same order.
                            HTMLUtils.AddHeader(writer, "Editable", new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "arcfm-field"));
                            HTMLUtils.AddHeader(writer, "Visible", new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "arcfm-field"));
                            HTMLUtils.AddHeader(writer, "Allow Nulls", new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "arcfm-field"));
                            HTMLUtils.AddHeader(writer, "Clear On Create", new KeyValuePair<HtmlTextWriterAttribute, string>(HtmlTextWriterAttribute.Class, "arcfm-field"));
                        }

                        HTMLUtils.AddMetadataHeaders(writer);
                    }

                    // A constant key leaves the fields in their list order, because OrderBy is a
                    // stable sort.
                    var fields = table.Fields.OrderBy(w => 1);
                    if (supportsArcFM)
                    {
                        // This orders by the Index of the first subtype entry, which is not
                        // necessarily the base entry. FirstOrDefault returns null for a field with
                        // no entries, and reading Index would then throw.
                        fields = table.Fields.OrderBy(w => w.SubtypeProperties.FirstOrDefault().Index.Value);
                    }

                    foreach (var field in fields)
                    {
                        // Required fields never get the added or deleted class. For other fields,
                        // IsNew takes priority over IsDeletedAnyWay.
                        if (!field.IsRequired)
                        {
                            if (field.IsNew)
                            {
                                writer.AddAttribute(HtmlTextWriterAttribute.Class, "added");
                            }
                            else if (field.IsDeletedAnyWay)
                            {
                                writer.AddAttribute(HtmlTextWriterAttribute.Class, "deleted");
                            }
                        }
                        using (writer.RenderTag(HtmlTextWriterTag.Tr))
                        {
                            HTMLUtils.AddValue(writer, field.Name, false, false);
                            // The changed flag is suppressed for deleted fields, so a deleted row
                            // does not also mark its alias, type or length as changed.
                            HTMLUtils.AddValue(writer, field.Alias.Value, field.Alias.Changed && !field.IsDeletedAnyWay, false);
                            HTMLUtils.AddValue(writer, field.Type.ToString(), field.Type.Changed && !field.IsDeletedAnyWay, false);
                            HTMLUtils.AddValue(writer, HTMLUtils.GetLength(field), field.Length.Changed && !field.IsDeletedAnyWay, false);

                            var stRep = field.SubtypeProperties.First(w => w.SubtypeCode == -1);
                            var domainVaried = field.SubtypeProperties.Exists(w => w.Domain.Value != "" && stRep.Domain.Value != w.Domain.Value);
                            var defaultVaried = field.SubtypeProperties.Exists(w => w.DefaultValue.Value != "" && stRep.DefaultValue.Value != w.DefaultValue.Value);
                            // Domain is the only cell that passes true as the fourth argument.
                            // Domain and default value also get a subtype tooltip from
                            // GenerateSubtypeTooltip.
                            HTMLUtils.AddValue(writer, stRep.Domain.Value, stRep.Domain.Changed && !field.IsDeletedAnyWay, true, "domains", "domain", domainVaried ? "&dagger;" : "", HTMLUtils.GenerateSubtypeTooltip(table, field, w => w.Domain));
                            HTMLUtils.AddValue(writer, stRep.DefaultValue.Value, stRep.DefaultValue.Changed && !field.IsDeletedAnyWay, false, "", "", defaultVaried ? "&dagger;" : "", HTMLUtils.GenerateSubtypeTooltip(table, field, w => w.DefaultValue));
                            if (supportsArcFM)
                            {
                                var editableVaried = field.SubtypeProperties.Exists(w => stRep.Editable.Value != w.Editable.Value);
                                var visibleVaried = field.SubtypeProperties.Exists(w => stRep.Visible.Value != w.Visible.Value);
                                var allowNullVaried = field.SubtypeProperties.Exists(w => stRep.AllowNulls.Value != w.AllowNulls.Value);
                                var clearOnCreateVaried = field.SubtypeProperties.Exists(w => stRep.ClearOnCreate.Value != w.ClearOnCreate.Value);
                                // The ArcFM cells print Yes or No from the base entry. They append
                                // a dagger when any subtype entry differs and get no tooltip.
                                HTMLUtils.AddValue(writer, stRep.Editable.Value ? "Yes" : "No", stRep.Editable.Changed, false, "", "", editableVaried ? "&dagger;" : "");
                                HTMLUtils.AddValue(writer, stRep.Visible.Value ? "Yes" : "No", stRep.Visible.Changed, false, "", "", visibleVaried ? "&dagger;" : "");
                                HTMLUtils.AddValue(writer, stRep.AllowNulls.Value ? "Yes" : "No", stRep.AllowNulls.Changed, false, "", "", allowNullVaried ? "&dagger;" : "");
                                HTMLUtils.AddValue(writer, stRep.ClearOnCreate.Value ? "Yes" : "No", stRep.ClearOnCreate.Changed, false, "", "", clearOnCreateVaried ? "&dagger;" : "");
                            }

                            // Metadata cells come last, matching the order of AddMetadataColDefs
                            // and AddMetadataHeaders.
                            HTMLUtils.AddMetadataFields<string>(writer, field);

                        }
                    }

                }
            }
        }
    }
}
