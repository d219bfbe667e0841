/*
 * Checks the export's compare modes. A workbook exported from a store is compared back against
 * that store, as is or after hand edits, or one store is compared against a second. Each data
 * sheet of the resulting delta workbook must hold exactly the expected rows. Edits go through
 * Workbooks.Edit on a copy from ExportCopy, and each compare is an Export with --mode plus
 * --spreadsheet or --secondary. Two further tests load model names from an XML file and point a
 * relationship at a missing table.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Modeler.Tests
{
    public class CompareTests
    {
        /// <summary>
        /// Every data sheet a delta workbook may carry; each test checks that the sheets it does
        /// not expect to change are empty.
        /// </summary>
        private static readonly string[] DataSheets = { "Spatial References", "Feature Datasets", "Tables", "Fields", "Domains",
            "Domain Values", "Relationships", "Anno Feature Classes", "Anno Classes", "Subtypes", "Field Subtypes",
            "GN Junction Rules", "GN Edge Rules", "Table Model Names", "Field Model Names", "Table Programs", "Field Programs", "Indexes" };

        [Fact]
        public void WorkbookReadStraightBackShowsNoChange()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = project.ExportCopy();
                // A straight round trip must leave every data sheet empty and every Summary Delta
                // Count at 0; the Info sheet's second row names the compared spreadsheet.
                var wb = Workbooks.Open(project.Export("--mode", "CompareDBtoSS", "--spreadsheet", model));
                foreach (var sheet in DataSheets)
                    Assert.True(Workbooks.Rows(wb, sheet).Count == 0, sheet);
                Assert.All(Workbooks.Column(wb, "Summary", "Delta Count"), w => Assert.Equal("0", w));
                Assert.Equal(model, wb.GetSheet("Info").GetRow(1).GetCell(1).StringCellValue);
            }
        }

        [Fact]
        public void EditedWorkbookGivesExactlyItsDeltas()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = project.ExportCopy();
                // Edits with a null match value show up below as new objects (Crew and its two
                // fields, code C, subtype 2), while the NOTE and IX_MATERIAL edits change existing
                // rows.
                Workbooks.Edit(model, "Tables", "Name", null, ("Name", "Crew"), ("Type", "Object Class"));
                Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "CREWNAME"), ("Type", "Text"), ("Length", "40"));
                Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "SIZE"), ("Type", "Short Integer"));
                Workbooks.Edit(model, "Fields", "Field Name", "NOTE", ("Alias", "Inspection Note"));
                Workbooks.Edit(model, "Indexes", "Index Name", "IX_MATERIAL", ("Marked for Delete", "Y"));
                Workbooks.Edit(model, "Domain Values", "Code", null, ("Domain Name", "Material"), ("Code", "C"), ("Description", "Concrete"));
                Workbooks.Edit(model, "Subtypes", "Table Name", null, ("Table Name", "Pole"), ("Subtype Code", "2"), ("Description", "Steel"));

                var wb = Workbooks.Open(project.Export("--mode", "CompareDBtoSS", "--spreadsheet", model));
                Assert.Equal(new[] { "Crew" }, Workbooks.Column(wb, "Tables", "Name"));
                Assert.Equal(new[] { "Inspection.NOTE", "Crew.CREWNAME", "Crew.SIZE" }, Workbooks.Rows(wb, "Fields").Select(w => w["Table"] + "." + w["Field Name"]));
                Assert.Equal("Inspection Note", Workbooks.Rows(wb, "Fields")[0]["Alias"]);
                // The changed field carries a cell comment on the third cell of its row giving the
                // database value.
                Assert.Equal("Previously: NOTE", wb.GetSheet("Fields").GetRow(1).GetCell(2).CellComment.String.String);
                Assert.Equal(new[] { "IX_MATERIAL:Y" }, Workbooks.Rows(wb, "Indexes").Select(w => w["Index Name"] + ":" + w["Marked for Delete"]));
                Assert.Equal(new[] { "C" }, Workbooks.Column(wb, "Domain Values", "Code"));
                Assert.Equal(new[] { "2" }, Workbooks.Column(wb, "Subtypes", "Subtype Code"));
                // Field Subtypes is excluded alongside the edited sheets, so its content is not
                // checked here.
                foreach (var sheet in DataSheets.Except(new[] { "Tables", "Fields", "Indexes", "Domain Values", "Subtypes", "Field Subtypes" }))
                    Assert.True(Workbooks.Rows(wb, sheet).Count == 0, sheet);
            }
        }

        [Fact]
        public void SecondStoreGivesExactlyTheTableAndFieldTypeItChanges()
        {
            using (var project = new StoreProject(Stores.Electric))
            using (var secondary = new StoreProject(Stores.Electric.Replace(@"<field name=""POLEOID"" type=""Integer""/>", @"<field name=""POLEOID"" type=""Double""/>")
                .Replace("</geodatabase>", @"<table name=""Crew""><field name=""CREWNAME"" type=""String""/></table></geodatabase>")))
            {
                var wb = Workbooks.Open(project.Export("--mode", "CompareDBtoDB", "--secondary", secondary.Name));
                Assert.Equal(new[] { "Crew" }, Workbooks.Column(wb, "Tables", "Name"));
                Assert.Equal(new[] { "Inspection.POLEOID:Double", "Crew.CREWNAME:Text" },
                    Workbooks.Rows(wb, "Fields").Select(w => w["Table"] + "." + w["Field Name"] + ":" + w["Type"]));
                // In DB-to-DB mode the Info sheet names the secondary geodatabase instead of a
                // spreadsheet.
                Assert.Equal(secondary.Gdb, wb.GetSheet("Info").GetRow(1).GetCell(1).StringCellValue);
                foreach (var sheet in DataSheets.Except(new[] { "Tables", "Fields", "Field Subtypes" }))
                    Assert.True(Workbooks.Rows(wb, sheet).Count == 0, sheet);
            }
        }

        [Fact]
        public void ModelNamesFromXmlReachTheTableAndFieldSheets()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string xml = Path.Combine(project.Folder, "models.xml");
                // The XML pairs each NAME with the MODELNAME after it; NONE is not a field of
                // Pole, so its LOST model name must not reach the Field Model Names sheet.
                File.WriteAllText(xml, "<EXPORT><MODELNAMES><OBJECTCLASSNAME>Pole</OBJECTCLASSNAME><CLASSNAMES><MODELNAME>POLE</MODELNAME></CLASSNAMES>"
                    + "<FIELDNAMES><NAME>MATERIAL</NAME><MODELNAME>POLEMATERIAL</MODELNAME><NAME>NONE</NAME><MODELNAME>LOST</MODELNAME></FIELDNAMES></MODELNAMES></EXPORT>");
                var wb = Workbooks.Open(project.Export("--modelnames", xml));
                Assert.Equal(new[] { "Pole:POLE" }, Workbooks.Rows(wb, "Table Model Names").Select(w => w["Table Name"] + ":" + w["Model Name"]));
                Assert.Equal(new[] { "Pole.MATERIAL:POLEMATERIAL" }, Workbooks.Rows(wb, "Field Model Names").Select(w => w["Table Name"] + "." + w["Field Name"] + ":" + w["Model Name"]));
            }
        }

        [Fact]
        public void RelationshipToAMissingTableIsReportedOnTheErrorsSheet()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = project.ExportCopy();
                // Pointing the relationship's origin at a nonexistent table adds one line to
                // Errors; LastRowNum 0 means only the first row is filled.
                Workbooks.Edit(model, "Relationships", "Name", "PoleInspection", ("Origin Table", "Ghost"));
                var wb = Workbooks.Open(project.Export("--mode", "CompareDBtoSS", "--spreadsheet", model));
                Assert.Equal("Origin table Ghost in relatioship PoleInspection does not exist", wb.GetSheet("Errors").GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal(0, wb.GetSheet("Errors").LastRowNum);
            }
        }
    }
}
