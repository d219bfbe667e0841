/*
 * Runs the ArcFM side of the modeler end to end against a generated electric store. Each test
 * builds a StoreProject from an XML string with ArcFM properties spliced in, then runs an export,
 * a compare, a named processor or the reader on it. It then checks the resulting workbook or
 * in-memory representation row by row. The store string is derived once from Stores.Electric by
 * text replacement, and one test alters it further. Exports go through project.Export, processors
 * through project.Run or Start.Run, and the last test calls GDBReader directly.
 */
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.Readers;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;
using Xunit;

namespace Modeler.Tests
{
    public class ArcFMTests
    {
        /// <summary>
        /// The electric store with ArcFM properties on Pole (display field, a program on subtype 1,
        /// field settings and a field program there, model names) and on Inspection (display field,
        /// a program on the whole class, model names).
        /// </summary>
        private static readonly string Store = Stores.Electric
            .Replace(@"featureType=""SimpleJunction"">", @"featureType=""SimpleJunction"" modelNames=""POLE,STRUCTURE"">")
            .Replace(@"domain=""Material""/>", @"domain=""Material"" modelNames=""POLEMATERIAL""/>")
            .Replace(@"<index name=""IX_MATERIAL""", @"<arcfm displayField=""MATERIAL""><subtype code=""1"">
        <program type=""FeatureCreateExecuted"" name=""Set Defaults"" uid=""{11111111-1111-1111-1111-111111111111}""/>
        <field name=""HEIGHT"" visible=""false"" allowNulls=""false""/>
        <field name=""MATERIAL"" allowNulls=""false"" allowMassUpdate=""true"" clearOnCreate=""true"">
          <program type=""FieldCheckFieldExecuted"" name=""Material Check"" uid=""{22222222-2222-2222-2222-222222222222}""/>
        </field></subtype></arcfm>
      <index name=""IX_MATERIAL""")
            .Replace(@"<table name=""Inspection"" alias=""Inspections"">", @"<table name=""Inspection"" alias=""Inspections"" modelNames=""INSPECTION"">
    <arcfm displayField=""NOTE""><subtype><program type=""FeatureUpdateExecuted"" name=""Stamp Date"" uid=""{33333333-3333-3333-3333-333333333333}""/></subtype></arcfm>");

        [Fact]
        public void ExportWritesExactlyTheStoresArcFMProperties()
        {
            // Each test works inside a using block on its own StoreProject, so the project is
            // disposed even when an assertion throws.
            using (var project = new StoreProject(Store))
            {
                // The value Export returns is opened as a workbook, and the asserts below read its
                // ArcFM sheets.
                var wb = Workbooks.Open(project.Export("--arcfm"));
                // Pole has two model names because its modelNames attribute is split on the comma;
                // the expected order puts Inspection's row before Pole's.
                Assert.Equal(new[] { "Inspection:INSPECTION", "Pole:POLE", "Pole:STRUCTURE" }, Workbooks.Rows(wb, "Table Model Names").Select(w => w["Table Name"] + ":" + w["Model Name"]));
                Assert.Equal(new[] { "Pole.MATERIAL:POLEMATERIAL" }, Workbooks.Rows(wb, "Field Model Names").Select(w => w["Table Name"] + "." + w["Field Name"] + ":" + w["Model Name"]));
                // Subtype Code reads Default for a program set on the whole class and 1 for one
                // set on subtype 1; FeatureUpdateExecuted in the XML shows as Feature Update.
                Assert.Equal(new[] { "Inspection Default Feature Update:Stamp Date", "Pole 1 Feature Create:Set Defaults" },
                    Workbooks.Rows(wb, "Table Programs").Select(w => w["Table Name"] + " " + w["Subtype Code"] + " " + w["Program Type"] + ":" + w["Program Name"]));
                // The FieldCheckFieldExecuted program nested in the MATERIAL field element appears
                // as a Field Validation Rule; this sheet's column is FieldName, not Field Name as
                // on the model name sheet.
                Assert.Equal(new[] { "Pole 1 MATERIAL Field Validation Rule:Material Check" },
                    Workbooks.Rows(wb, "Field Programs").Select(w => w["Table Name"] + " " + w["Subtype Code"] + " " + w["FieldName"] + " " + w["Program Type"] + ":" + w["Program Name"]));
                // One display field per Tables row in that sheet's order: NOTE for Inspection,
                // MATERIAL for Pole, and a blank for a table without an arcfm element.
                Assert.Equal(new[] { "NOTE", "MATERIAL", "" }, Workbooks.Column(wb, "Tables", "ArcFM Display Field"));
                // For each field with a row under subtype 1, six columns are joined with spaces; a
                // column missing from the row becomes a dash, so the string also checks which
                // cells are empty.
                var wood = Workbooks.Rows(wb, "Field Subtypes").Where(w => w["Subtype"] == "1").ToDictionary(w => w["Field"],
                    w => string.Join(" ", new[] { "Index", "Visible", "Editable", "Allow Nulls", "Allow Mass Update", "Clear On Create" }.Select(c => w.TryGetValue(c, out string v) ? v : "-")));
                // visible=false gives Visible FALSE and allowNulls=false gives Allow Nulls FALSE;
                // with no allowMassUpdate attribute that cell is absent (dash), while Clear On
                // Create still reads FALSE.
                Assert.Equal("1 FALSE TRUE FALSE - FALSE", wood["HEIGHT"]);
                // MATERIAL keeps Visible TRUE because the XML sets no visible attribute;
                // allowMassUpdate and clearOnCreate both come through as TRUE.
                Assert.Equal("2 TRUE TRUE FALSE TRUE TRUE", wood["MATERIAL"]);
            }
        }

        [Fact]
        public void EditedProgramIsReadBackAsExactlyThatDelta()
        {
            using (var project = new StoreProject(Store))
            {
                // The copy is the workbook the test edits; renaming the subtype 1 program from Set
                // Defaults to Set Pole Defaults is its only change.
                string model = project.ExportCopy("--arcfm");
                Workbooks.Edit(model, "Table Programs", "Program Name", "Set Defaults", ("Program Name", "Set Pole Defaults"));

                // Comparing the database to the edited sheet is done in CompareDBtoSS mode with
                // --arcfm, so the ArcFM sheets take part in the delta.
                var wb = Workbooks.Open(project.Export("--arcfm", "--mode", "CompareDBtoSS", "--spreadsheet", model));
                // The rename yields two rows for the same table and subtype: one with the database
                // name and one with the edited name.
                Assert.Equal(new[] { "Pole 1:Set Defaults", "Pole 1:Set Pole Defaults" }, Workbooks.Rows(wb, "Table Programs").Select(w => w["Table Name"] + " " + w["Subtype Code"] + ":" + w["Program Name"]));
                // Tables and Field Subtypes carry ArcFM columns as well, so they must also stay
                // empty when only a program name changed.
                foreach (var sheet in new[] { "Table Model Names", "Field Model Names", "Field Programs", "Tables", "Field Subtypes" })
                    Assert.True(Workbooks.Rows(wb, sheet).Count == 0, sheet);
            }
        }

        [Fact]
        public void ArcFMReportListsExactlyTheStoresProperties()
        {
            using (var project = new StoreProject(Store))
            {
                // Run returns the console output, which must name the report file built from the
                // output folder and the project name.
                string output = project.Run("ArcFM Report", "--arcfm");
                string file = Path.Combine(project.OutputFolder, "ArcFM Report " + project.Name + ".xls");
                Assert.Contains(file, output);

                // Every row whose value is not what a class without ArcFM properties shows.
                var rows = Workbooks.Rows(Workbooks.Open(file), "Properties");
                // These property:value pairs are what a class without ArcFM properties shows; rows
                // matching them are filtered out, along with Unchecked rows and rows that have no
                // Value cell.
                var defaults = new[] { "Visible:Yes", "Editable:Yes", "Allow NULL Values:Yes", "Allow Mass Attribute Update:No", "Reset After Create:No" };
                // Each key joins whichever of Object, Field Name and Subtype Code are present with
                // the property. Subtype 1 appears as Wood, class-wide settings as Default, and
                // model names as Unassociated, with Pole's two names joined by a newline.
                Assert.Equal(new[] { "Inspection Default Primary Display Field:NOTE", "Inspection Default FeatureUpdate:Stamp Date", "Inspection Unassociated:INSPECTION",
                    "Pole Default Primary Display Field:MATERIAL", "Pole Unassociated:POLE\nSTRUCTURE", "Pole MATERIAL Unassociated:POLEMATERIAL",
                    "Pole Wood Primary Display Field:MATERIAL", "Pole Wood FeatureCreate:Set Defaults", "Pole MATERIAL Wood Allow NULL Values:No",
                    "Pole MATERIAL Wood Allow Mass Attribute Update:Yes", "Pole MATERIAL Wood Reset After Create:Yes", "Pole MATERIAL Wood Material Check:Checked",
                    "Pole HEIGHT Wood Visible:No", "Pole HEIGHT Wood Allow NULL Values:No" },
                    rows.Where(w => w.ContainsKey("Value") && w["Value"] != "Unchecked" && !defaults.Contains(w["ArcFM Property"] + ":" + w["Value"]))
                        .Select(w => string.Join(" ", new[] { "Object", "Field Name", "Subtype Code", "ArcFM Property" }.Where(w.ContainsKey).Select(c => w[c])) + ":" + w["Value"]));
                // Only validation rule programs get a Checked or Unchecked row.
                Assert.Equal(new[] { "Material Check" }, rows.Where(w => w.ContainsKey("Value") && w["Value"].EndsWith("hecked")).Select(w => w["ArcFM Property"]).Distinct());
            }
        }

        [Fact]
        public void ArcFMSpreadsheetShowsTheVisibleFieldsOfEachFeatureClassInArcFMOrder()
        {
            // HEIGHT's hidden setting moves onto SUBTYPECD, so the Pole sheet must list HEIGHT but
            // not SUBTYPECD.
            using (var project = new StoreProject(Store.Replace(@"<field name=""HEIGHT"" visible=""false"" allowNulls=""false""/>",
                @"<field name=""SUBTYPECD"" visible=""false""/><field name=""HEIGHT""/>")))
            {
                string output = project.Run("ArcFM Spreadsheet", "--arcfm");
                string file = Path.Combine(project.OutputFolder, "ArcFM Spreadsheet " + project.Name + ".xls");
                Assert.Contains(file, output);

                var wb = Workbooks.Open(file);
                // Info plus one sheet per feature class; the Inspection table gets no sheet.
                Assert.Equal(new[] { "Info", "Pole", "PriOH" }, Workbooks.SheetNames(wb));
                var pole = wb.GetSheet("Pole");
                // Column A is read against column B, and missing rows are skipped. The first row
                // pairs the class with its subtype description, and the fields follow in ArcFM
                // order without the hidden SUBTYPECD.
                Assert.Equal(new[] { "Pole:Wood", "HEIGHT:40", "MATERIAL:Wood" },
                    Enumerable.Range(0, pole.LastRowNum + 1).Select(pole.GetRow).Where(w => w != null).Select(w => w.GetCell(0) + ":" + w.GetCell(1)));
            }
        }

        [Fact]
        public void AnomalyReportListsArcFMPropertyErrorsOnlyWithArcFM()
        {
            using (var project = new StoreProject(Store))
            {
                // The path is fixed before either run, so the same file is reopened after the run
                // without --arcfm.
                string file = Path.Combine(project.OutputFolder, "Anomaly Report " + project.Name + ".xls");
                project.Run("Anomaly Report", "--arcfm");
                // Both classes are flagged as not ArcFM'd even though they carry programs;
                // class-level issues show N/A for subtype and field. HEIGHT on subtype 1 is
                // flagged as hidden yet required because it disallows nulls.
                Assert.Equal(new[] { "Pole|N/A|N/A|Table is not ArcFM'd but has AUs or other programs assigned", "Pole|1|HEIGHT|Field is non-visible but required",
                    "Inspection|N/A|N/A|Table is not ArcFM'd but has AUs or other programs assigned" },
                    Workbooks.Rows(Workbooks.Open(file), "ArcFM Property Errors").Select(w => w["Table Name"] + "|" + w["Subtype"] + "|" + w["Field Name"] + "|" + w["Issue"]));
                // Without --arcfm the same report must have no ArcFM Property Errors sheet at all.
                project.Run("Anomaly Report");
                Assert.DoesNotContain("ArcFM Property Errors", Workbooks.SheetNames(Workbooks.Open(file)));
            }
        }

        [Fact]
        public void StartRefusesTheArcFMProcessorsWithoutArcFMOrInACompareMode()
        {
            using (var project = new StoreProject(Store))
            {
                foreach (var processor in new[] { "ArcFM Report", "ArcFM Spreadsheet" })
                {
                    // Start.Run returns the exit code, 1 for a refusal, and passes the console
                    // text out through its out parameter.
                    Assert.Equal(1, Start.Run(out string output, "run", project.Name, processor));
                    Assert.Contains(processor + " requires ArcFM (--arcfm)", output);
                    // Even with --arcfm given, a CompareDBtoDB run against the project itself is
                    // refused, so each processor is checked for both refusals.
                    Assert.Equal(1, Start.Run(out output, "run", project.Name, processor, "--arcfm", "--mode", "CompareDBtoDB", "--secondary", project.Name));
                    Assert.Contains("does not run in mode CompareDBtoDB", output);
                }
            }
        }

        [Fact]
        public void ReadGDBArcFMAddsThePropertiesToTablesAlreadyRead()
        {
            using (var project = new StoreProject(Store))
            {
                // Reads the store without ArcFM first; ReadGDBArcFM then takes db by ref and adds
                // the ArcFM properties to the tables already read.
                var db = StoreProject.Read(project.Gdb, "");
                GDBReader.ReadGDBArcFM(ref db, GDBUtils.GetWorkspace2(project.Gdb), true, out IWorkspace ws);
                var pole = db.Tables.Single(w => w.Name == "Pole");
                Assert.Equal(("MATERIAL", "NOTE"), (pole.FMDisplayField.Value, db.Tables.Single(w => w.Name == "Inspection").FMDisplayField.Value));
                Assert.Equal(new[] { "POLE", "STRUCTURE" }, pole.ModelNames.Select(w => w.Name));
                // The Set Defaults program sits only on subtype 1, so it is read into that
                // subtype's events rather than the table's.
                Assert.Equal(new[] { "Set Defaults" }, pole.Subtypes.Single(w => w.SubtypeCode == 1).Events.Programs.Select(w => w.Name));
                FieldSubtypeRep material = pole.Fields.Single(w => w.Name == "MATERIAL").SubtypeProperties.Single(w => w.SubtypeCode == 1);
                // AllowMassUpdate is read through two Value layers, unlike AllowNulls.
                Assert.Equal((false, true), (material.AllowNulls.Value, material.AllowMassUpdate.Value.Value));
                Assert.Equal(new[] { "Material Check" }, material.Events.Programs.Select(w => w.Name));
            }
        }
    }
}
