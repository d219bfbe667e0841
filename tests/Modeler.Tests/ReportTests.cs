/*
 * Tests of the HTML and anomaly reports, each run through StoreProject on a store written from
 * XML. The first HTML test runs the report once on the database alone. It then runs it in
 * CompareDBtoSS mode against an edited copy of the exported workbook and checks which rows and
 * cells are marked added or changed. The second HTML test checks text escaping and dataset heading
 * anchors under a project name that contains an ampersand. The anomaly test builds its own store
 * with one instance of each anomaly and checks each anomaly sheet for exactly those rows.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Modeler.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Removes whitespace only between a closing &gt; and the next &lt;, so "&lt;tr&gt;\n
        /// &lt;td&gt;" compares as "&lt;tr&gt;&lt;td&gt;", while text inside an element keeps its
        /// spacing.
        /// </summary>
        private static string Page(string folder, string page)
        {
            return Regex.Replace(File.ReadAllText(Path.Combine(folder, page)), @">\s+<", "><");
        }

        [Fact]
        public void HtmlReportNamesEveryItemAndMarksTheDeltas()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                project.Run("HTML Report");
                string folder = Path.Combine(project.OutputFolder, "HTML Report");
                Assert.True(File.Exists(Path.Combine(folder, "css", "main.css")));
                // The first checks only look for names, so the files are read raw, without Page.
                string fds = File.ReadAllText(Path.Combine(folder, "fds.html")), tables = File.ReadAllText(Path.Combine(folder, "tables.html"));
                string domains = File.ReadAllText(Path.Combine(folder, "domains.html"));
                Assert.Contains("Electric", fds);
                foreach (var name in new[] { "Pole (Utility Pole)", "PriOH (PriOH)", "Inspection (Inspections)" })
                    Assert.Contains(name, tables);
                foreach (var name in new[] { "SUBTYPECD", "MATERIAL", "HEIGHT", "NOTE", "POLEOID" })
                    Assert.Contains("<td>" + name + "</td>", tables);
                foreach (var name in new[] { "Material", "Height", "Wood", "Steel" })
                    Assert.Contains(name, domains);
                // This run has nothing to compare with, so no row may be marked as added.
                Assert.DoesNotContain("class=\"added\"", tables + domains);

                // The edits below change only this copy in the project folder; the database stays
                // as it was.
                string model = project.ExportCopy();
                // A null key appends a row: a new object class Crew, then its field CREWNAME. NOTE
                // gets a new alias, and Material gets a new code C.
                Workbooks.Edit(model, "Tables", "Name", null, ("Name", "Crew"), ("Type", "Object Class"));
                Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "CREWNAME"), ("Type", "Text"));
                Workbooks.Edit(model, "Fields", "Field Name", "NOTE", ("Alias", "Inspection Note"));
                Workbooks.Edit(model, "Domain Values", "Code", null, ("Domain Name", "Material"), ("Code", "C"), ("Description", "Concrete"));
                project.Run("HTML Report", "--mode", "CompareDBtoSS", "--spreadsheet", model);

                tables = Page(folder, "tables.html");
                // The field known only to the spreadsheet is marked as an added row, while the
                // changed alias is marked on its cell alone.
                Assert.Contains("<tr class=\"added\"><td>CREWNAME</td>", tables);
                Assert.Contains("<td class=\"changed\">Inspection Note</td>", tables);
                Assert.Contains("<tr class=\"added\"><td>C</td><td>Concrete</td>", Page(folder, "domains.html"));
                // The new class is listed on the dataset page and links to its anchor on the
                // tables page, "table-crew".
                Assert.Contains("class=\"added\"><a href=\"tables.html#table-crew\">Crew</a>", Page(folder, "fds.html"));
            }
        }

        [Fact]
        public void HtmlReportWritesTextAsTextAndAnchorsTheDatasetHeadings()
        {
            // The XML entities decode into a domain description "Pole <material> & finish" and a
            // NOTE alias "Notes & Remarks", which the pages must escape again.
            using (var project = new StoreProject(Stores.Electric.Replace("Pole material", "Pole &lt;material&gt; &amp; finish")
                .Replace(@"<field name=""NOTE""", @"<field name=""NOTE"" alias=""Notes &amp; Remarks""")))
            {
                // A second project on the same store whose name contains &; StoreProject's Dispose
                // does not remove it, so the finally block deletes it.
                string name = project.Name + " R&D";
                Assert.Equal(0, Start.Run(out string output, "save-project", name, project.Gdb, ""));
                try
                {
                    // On failure, the assertion message is the start's output.
                    Assert.True(Start.Run(out output, "run", name, "HTML Report") == 0, output);
                    // Start.Run is called directly here, so the output folder is the one
                    // StoreProject's constructor set: Folder/out/<name>.
                    string folder = Path.Combine(project.Folder, "out", name, "HTML Report");
                    // The & in the project name appears once as &amp;, neither raw nor escaped
                    // twice.
                    Assert.Contains("Project " + name.Replace("&", "&amp;"), Page(folder, "index.html"));
                    Assert.Contains("Material (Pole &lt;material&gt; &amp; finish)", Page(folder, "domains.html"));
                    string tables = Page(folder, "tables.html");
                    Assert.Contains("<td>Notes &amp; Remarks</td>", tables);
                    // The heading's id is the dataset name followed directly by "tables". \s*
                    // allows for whitespace around the text, which Page does not strip.
                    Assert.Matches(@"<h4 id=""Electrictables"">\s*Electric\s*</h4>", tables);
                }
                finally
                {
                    Start.Run(out _, "delete-project", name);
                }
            }
        }

        /// <summary>
        /// Each anomaly is present once. Unused is not referenced by any field, and Empty has no
        /// codes. MATERIAL is 2 long while code STEEL is 5. OWNER has two aliases, and Tower has no
        /// IX_SHAPE index. Label class Missing names COLOR, which Pole lacks, and Broken ends in a
        /// dangling &amp;. NOTE is 50 long on Pole but 10 on Tower.
        /// </summary>
        private const string Anomalies = @"<geodatabase>
  <codedValueDomain name=""Material"" type=""String""><code value=""W"" name=""Wood""/><code value=""STEEL"" name=""Steel""/></codedValueDomain>
  <codedValueDomain name=""Unused"" type=""String""><code value=""A"" name=""Alpha""/></codedValueDomain>
  <codedValueDomain name=""Empty"" type=""String""/>
  <featureClass name=""Pole"" shapeType=""Point"">
    <field name=""MATERIAL"" type=""String"" length=""2"" domain=""Material""/>
    <field name=""OWNER"" type=""String"" length=""20"" alias=""Owner""/>
    <field name=""TAG"" type=""String"" length=""5"" domain=""Empty""/>
    <field name=""NOTE"" type=""String"" length=""50""/>
    <index name=""IX_SHAPE"" fields=""SHAPE""/>
    <row MATERIAL=""W"" OWNER=""City""/>
  </featureClass>
  <featureClass name=""Tower"" shapeType=""Point""><field name=""OWNER"" type=""String"" alias=""Tower Owner""/><field name=""NOTE"" type=""String"" length=""10""/></featureClass>
  <featureClass name=""PoleAnno"" featureType=""Annotation"">
    <index name=""IX_SHAPE"" fields=""SHAPE""/>
    <annotation linkedClass=""Pole"">
      <symbol id=""0""/>
      <labelClass name=""Good"" expression=""[MATERIAL] &amp; &quot; &quot; &amp; [OWNER]""/>
      <labelClass name=""Missing"" expression=""[COLOR]""/>
      <labelClass name=""Broken"" expression=""[OWNER] &amp;""/>
    </annotation>
  </featureClass>
</geodatabase>";

        [Fact]
        public void AnomalyReportListsExactlyTheStoresAnomalies()
        {
            using (var project = new StoreProject(Anomalies))
            {
                project.Run("Anomaly Report");
                var wb = Workbooks.Open(Path.Combine(project.OutputFolder, "Anomaly Report " + project.Name + ".xls"));
                Assert.Equal(new[] { "Unused" }, Workbooks.Column(wb, "Unused Domains", "Domain"));
                Assert.Equal(new[] { "Empty" }, Workbooks.Column(wb, "Emtpy Domains", "Domain Name"));
                // Reads as column length 2 against the longest code, STEEL, at 5 characters; W at
                // 1 fits.
                Assert.Equal(new[] { "Pole.MATERIAL:2<5" }, Workbooks.Rows(wb, "Domain Field Lengths").Select(w => w["Table"] + "." + w["Field"] + ":" + w["Column Length"] + "<" + w["Domain Code Length"]));
                // Both aliases of OWNER sit in one cell, joined by ", ".
                Assert.Equal(new[] { "OWNER:Owner, Tower Owner" }, Workbooks.Rows(wb, "Inconsistent Field Aliases").Select(w => w["Field Name"] + ":" + w["Aliases"]));
                // Pole and PoleAnno declare IX_SHAPE, so only Tower is listed.
                Assert.Equal(new[] { "Tower" }, Workbooks.Column(wb, "Missing Spatial Indexes", "Table Name"));
                // Good is valid and is left out; the other two keep their declared order.
                Assert.Equal(new[] { "Missing", "Broken" }, Workbooks.Column(wb, "Invalid Anno Expressions", "Annotation Class"));
                // The name is 31 characters long, the most an xls sheet name allows. Only Missing
                // names a field absent from Pole; Broken is invalid without naming any field.
                Assert.Equal(new[] { "Missing:COLOR" }, Workbooks.Rows(wb, "Invalid Fields in Anno Expressi").Select(w => w["Annotation Class"] + ":" + w["Field"]));
                // Only NOTE is listed: its lengths are 50 and 10, in Pole-then-Tower order. OWNER,
                // which differs by alias, appears only on the alias sheet.
                Assert.Equal(new[] { "NOTE:Field has same name/alias but lengths: 50, 10" }, Workbooks.Rows(wb, "Inconsistent Field Values").Select(w => w["Field Name"] + ":" + w["Issue"]));
                // Material's two descriptions differ, and each domain field is String like its
                // domain, so these sheets get no rows.
                foreach (var none in new[] { "Domain Description Duplicates", "Field Domain Type Mismatch" })
                    Assert.Empty(Workbooks.Rows(wb, none));
            }
        }
    }
}
