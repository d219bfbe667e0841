/*
 * Renders the whole database model as one HTML data dictionary and writes it to "Data Model
 * <project name>.html" in the project's output folder. The public Process builds the path and the
 * result, and the private Process walks the model with one HtmlTextWriter. It writes a table of
 * contents with one entry per table owner, then each owner's tables with a field grid, then every
 * domain with its value grid. The helper methods each emit one small element, and several rely on
 * HtmlTextWriter applying queued attributes to the next opened tag. Rows and cells are coloured
 * green, red or orange to mark new, deleted and changed items.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.HTML;
using SelviTix.Modeler.Core.Representations;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace SelviTix.Modeler.Core.Processors.Core
{
    internal class HTMLGenerator 
    {
        #region IOutputProcessor Members

        public string Name => "HTML Report";

        public bool RequiresArcFM => false;

        public OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // Change data is always requested here, so this report always carries the Change
            // Version and Change Reason columns.
            var addChangeData = true;
            // The file name is built from the project name, so a project named "Water" gives "Data
            // Model Water.html"; an existing file of that name is replaced by the final
            // File.WriteAllText.
            string filename = "Data Model " + project.Name + ".html";
            string fullPath = Path.Combine(project.OutputFolder, filename);

            Process(dbRep, addChangeData, fullPath);
            // The result always reports Success; an exception from rendering or writing propagates
            // out of this method rather than producing a failed result.
            OutputProcessorResult result = new OutputProcessorResult();
            result.Result = ProcessorResult.Success;
            result.OutputFiles = new List<OutputFile>(new OutputFile[] {
                new OutputFile() {Name = "Output HTML", Path = fullPath }});
            return result;
        }

        private static void Process(DBRep db, bool addChangeData, string outputFile)
        {
            // Markup accumulates in memory and only reaches disk at the final File.WriteAllText,
            // so a failure part-way through leaves no partial file.
            StringWriter output = new StringWriter();
            using (HtmlTextWriter writer = new HtmlTextWriter(output))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Html);
                // The type attribute is queued before RenderBeginTag so that it lands on the style
                // tag; no head element is opened, so the style sits directly inside html.
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
                writer.RenderBeginTag(HtmlTextWriterTag.Style);
                writer.Write("* {font-family: Arial}\n table, th, td{border: 1px solid black;} table{border-collapse:collapse;}");
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.Body);

                // Distinct is deferred, so this query is re-run over db.Tables by both owner
                // loops; each owner appears once in each loop.
                IEnumerable<string> owners = db.Tables.Select(w => w.Owner).Distinct();

                writer.RenderBeginTag(HtmlTextWriterTag.H1);
                writer.Write("GeoData Modeler Data Dictionary");
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.H2);
                writer.Write("Table of Contents");
                writer.RenderEndTag();
                // This blockquote wraps only the "Tables / Feature Classes" heading and is closed
                // again before the owner entries.
                writer.RenderBeginTag(HtmlTextWriterTag.Blockquote);


                writer.RenderBeginTag(HtmlTextWriterTag.H3);
                // Links to the element with id "tables" that heads the tables section further
                // down.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#tables");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Tables / Feature Classes");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();

                foreach (var owner in owners)
                {
                    // Two nested blockquotes indent each owner entry one level deeper than the
                    // section headings.
                    writer.RenderBeginTag(HtmlTextWriterTag.Blockquote);
                    writer.RenderBeginTag(HtmlTextWriterTag.Blockquote);
                    writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    // The anchor must match the id written on the owner heading in the tables
                    // section; an owner "GIS" links to "#GIStables".
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#" + owner + "tables");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write(owner + " Tables");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Blockquote);
                writer.RenderBeginTag(HtmlTextWriterTag.H3);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#domains");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Domains");
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();


                // An empty paragraph serves as vertical space between the contents and the tables
                // section.
                writer.RenderBeginTag(HtmlTextWriterTag.P);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Id, "tables");
                writer.RenderBeginTag(HtmlTextWriterTag.H2);
                writer.Write("Tables");
                writer.RenderEndTag();
                foreach (var owner in owners)
                {
                    // The attribute is added before RenderBeginTag, so it lands on the H4 itself.
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, owner + "tables");
                    writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    writer.Write(owner + " Tables");
                    writer.RenderEndTag();

                    // Tables are grouped by type, then sorted by name within each type.
                    foreach (TableRep currentTable in db.Tables.Where(w => w.Owner == owner).OrderBy(w => w.Type.Value).ThenBy(w => w.Name))
                    {
                        // Each table's block is wrapped in a paragraph that is closed after its
                        // field grid, at the end of this loop body.
                        writer.RenderBeginTag(HtmlTextWriterTag.P);
                        writer.RenderBeginTag(HtmlTextWriterTag.H4);
                        writer.Write(currentTable.Name);
                        writer.RenderEndTag();
                        // Only a table with a non-empty long description gets the italic
                        // description line and its line break.
                        if (currentTable.LongDescription != "")
                        {
                            writer.RenderBeginTag(HtmlTextWriterTag.I);
                            writer.Write(HttpUtility.HtmlEncode(currentTable.LongDescription));
                            writer.RenderEndTag();
                            NewLine(writer);
                        }

                        writer.Write("Alias: " + currentTable.Alias);
                        NewLine(writer);
                        // Type is written by its string form, while the feature class check below
                        // compares Type.Value.
                        writer.Write("Type: " + currentTable.Type);
                        NewLine(writer);
                        // Only feature classes show a geometry type; no line break follows it, and
                        // the empty paragraph below separates it from the grid.
                        if (currentTable.Type.Value == "Feature Class")
                            writer.Write("Geometry Type: " + currentTable.GeometryType);

                        writer.RenderBeginTag(HtmlTextWriterTag.P);
                        writer.RenderEndTag();

                        // A new table gets a green background over the whole grid; rows and cells
                        // may override it with their own colour.
                        if (currentTable.IsNew)
                            writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#92fb92");
                        writer.RenderBeginTag(HtmlTextWriterTag.Table);
                        // One col per column sets the widths; the count must stay in step with the
                        // header and data cells, seven columns plus two when change data is on.
                        AddColumn(writer, 250);
                        AddColumn(writer, 250);
                        AddColumn(writer, 70);
                        AddColumn(writer, 35);
                        AddColumn(writer, 35);
                        AddColumn(writer, 150);
                        AddColumn(writer, 350);

                        if (addChangeData)
                        {
                            AddColumn(writer, 35);
                            AddColumn(writer, 200);
                        }

                        // The header row is grey; the attribute is queued before the tr is opened
                        // so it applies to that row.
                        writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#B8B8B8");
                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                        AddHeader(writer, "Field Name");
                        AddHeader(writer, "Alias Name");
                        AddHeader(writer, "Type");
                        AddHeader(writer, "Length");
                        AddHeader(writer, "Null");
                        AddHeader(writer, "Domain");
                        AddHeader(writer, "Field Description");
                        if (addChangeData)
                        {
                            AddHeader(writer, "Change Version");
                            AddHeader(writer, "Change Reason");
                        }
                        writer.RenderEndTag();

                        foreach (FieldRep currentField in currentTable.Fields)
                        {
                            // Required fields never get a row colour, even if new or deleted; for
                            // the rest, new (green) takes precedence over deleted (red).
                            if (!currentField.IsRequired)
                            {
                                if (currentField.IsNew)
                                {
                                    writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#92fb92");
                                }
                                else if(currentField.IsDeletedAnyWay)
                                {
                                    writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#f98484");
                                }
                            }

                            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                            AddValue(writer, currentField.Name, false);
                            // A changed value gets an orange cell, except on deleted fields, so a
                            // deleted row keeps its red colour in every cell.
                            AddValue(writer, currentField.Alias.Value, currentField.Alias.Changed && !currentField.IsDeletedAnyWay);
                            AddValue(writer, currentField.Type.ToString(), currentField.Type.Changed && !currentField.IsDeletedAnyWay);
                            AddValue(writer, GetLength(currentField), currentField.Length.Changed && !currentField.IsDeletedAnyWay);
                            AddValue(writer, currentField.AllowNulls.Value ? "YES" : "", currentField.AllowNulls.Changed && !currentField.IsDeletedAnyWay);

                            // The entry with subtype code -1 supplies the field-level domain;
                            // First throws if the field has no such entry, which ends the whole
                            // report.
                            FieldSubtypeRep ft = currentField.SubtypeProperties.First(w => w.SubtypeCode == -1);

                            // The domain cell is rendered as a link to the domain's heading;
                            // AddValue builds the anchor with the same rule as the domain ids
                            // below, so "Pipe/Material Type" links to "#Pipe_MaterialType".
                            AddValue(writer, ft.Domain.Value, ft.Domain.Changed && !currentField.IsDeletedAnyWay, true);
                            // A description of "?" is treated as missing and the alias is shown in
                            // its place.
                            AddValue(writer, currentField.LongDescription == "?" ? currentField.Alias.Value : currentField.LongDescription, false);
                            if (addChangeData)
                            {
                                AddValue(writer, currentField.VersionChanged, false);
                                AddValue(writer, currentField.ChangeSource, false);
                            }
                            writer.RenderEndTag();
                        }
                        // Closes the table element, then the paragraph opened at the start of this
                        // table's block.
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                }

                // Target of the "#domains" link in the table of contents.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "domains");
                writer.RenderBeginTag(HtmlTextWriterTag.H2);
                writer.Write("Domains");
                writer.RenderEndTag();

                // Domains are listed by name; their ids are derived from the name, so names that
                // differ only by spaces, or by "/" versus "_", end up with the same id.
                foreach (DomainRep currentDomain in db.Domains.OrderBy(w => w.Name))
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.P);
                    // '/' becomes '_' and spaces are removed; AddValue applies the same rule to
                    // build its links, so both must change together.
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, currentDomain.Name.Replace('/', '_').Replace(" ", ""));
                    writer.RenderBeginTag(HtmlTextWriterTag.H4);
                    writer.Write(currentDomain.Name);
                    writer.RenderEndTag();
                    writer.RenderBeginTag(HtmlTextWriterTag.I);
                    // Unlike the table description, the domain description is written even when
                    // empty.
                    writer.Write(HttpUtility.HtmlEncode(currentDomain.LongDescription));
                    writer.RenderEndTag();
                    NewLine(writer);
                    // As with tables, a new domain colours its whole grid green.
                    if (currentDomain.IsNew)
                        writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#92fb92");
                    writer.RenderBeginTag(HtmlTextWriterTag.Table);
                    AddColumn(writer, 350);
                    AddColumn(writer, 350);
                    AddColumn(writer, 400);

                    writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#B8B8B8");
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    AddHeader(writer, "Value");
                    AddHeader(writer, "Description");
                    AddHeader(writer, "Long Description");

                    writer.RenderEndTag();

                    foreach (DomainValueRep currentValue in currentDomain.Values)
                    {
                        // Values have no required check, so a new value is green and a deleted one
                        // red, with new taking precedence.
                        if (currentValue.IsNew)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#92fb92");
                        }
                        else if(currentValue.IsDeletedAnyWay)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#f98484");
                        }
                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                        AddValue(writer, currentValue.Value, false);
                        // Only the description can show as changed; the value cell itself is never
                        // highlighted.
                        AddValue(writer, currentValue.Description.Value, currentValue.Description.Changed && !currentValue.IsDeletedAnyWay);
                        // A "?" long description is shown as an empty cell, not replaced by
                        // another value as it is for fields.
                        AddValue(writer, currentValue.LongDescription == "?" ? "" : currentValue.LongDescription, false);
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }
                writer.RenderEndTag(); // End body
                writer.RenderEndTag(); // End html
                // File.WriteAllText creates or overwrites the target file; the output folder must
                // already exist.
                File.WriteAllText(outputFile, output.ToString());
            }
        }

        /// <summary>
        /// Returns the length only for text, global ID and GUID fields, compared case-insensitively
        /// through ToUpper; a "Double" field gets an empty string, so numeric fields show no
        /// length.
        /// </summary>
        private static string GetLength(FieldRep fieldRep)
        {
            if (fieldRep.Type.Value.ToUpper() == "TEXT" || fieldRep.Type.Value.ToUpper() == "GLOBAL ID" || fieldRep.Type.Value.ToUpper() == "GUID")
            {
                return fieldRep.Length.ToString();
            }
            return "";
        }

        /// <summary>
        /// Emits an empty br through a begin and end tag pair.
        /// </summary>
        private static void NewLine(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Br);
            writer.RenderEndTag();
        }
        /// <summary>
        /// Queues the width before opening the col so the attribute attaches to it; the width is
        /// written as a plain number such as "250".
        /// </summary>
        private static void AddColumn(HtmlTextWriter writer, int width)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Width, width.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Col);
            writer.RenderEndTag();
        }
        private static void AddHeader(HtmlTextWriter writer, string value)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.Write(value);
            writer.RenderEndTag();
        }
        /// <summary>
        /// Writes one table cell with its value HTML-encoded. When changed is true the cell is
        /// orange, which overrides any row colour for that cell. When link is true the text is
        /// wrapped in an anchor whose target strips spaces and turns '/' into '_', matching the
        /// domain heading ids.
        /// </summary>
        private static void AddValue(HtmlTextWriter writer, string value, bool changed, bool link = false)
        {
            if (changed) writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#fdc96a");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            if (link)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#" + value.Replace('/', '_').Replace(" ", ""));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
            }
            writer.Write(HttpUtility.HtmlEncode(value));
            if (link)
                writer.RenderEndTag();
            writer.RenderEndTag();
        }

        public bool SupportsBaseline => true;

        public bool SupportsDBCompare => true;

        public bool SupportsSSCompare => true;

        public int DisplayPriority => 3;

        public string Description => "Generate an HTML document that describes the database";

        #endregion

    }
}
