/*
 * Tests that drive the command-line start against a throwaway project over the Electric store and
 * check what comes back. One test runs the spreadsheet export, reopens the workbook and compares
 * each sheet's rows with the items the store XML declares. The other checks that the start returns
 * exit code 1 with a message for an unknown processor and for a mode a processor lacks. Each test
 * wraps its project in using, so the project is deleted through the start even when an assertion
 * fails.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Modeler.Tests
{
    public class ExportTests
    {
        [Fact]
        public void ExportWritesEverySheetWithExactlyTheStoresItems()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string output = project.Run("Data Model Spreadsheet");
                string file = Path.Combine(project.OutputFolder, "Data Model " + project.Name + ".xls");
                // The start's output must name the written workbook: "Data Model <project
                // name>.xls" in the project's own output folder.
                Assert.Contains(file, output);

                var wb = Workbooks.Open(file);
                // Sheet order is compared along with the names, so adding or reordering a sheet in
                // the export breaks this assertion.
                Assert.Equal(new[] { "Info", "Summary", "Errors", "Spatial References", "Feature Datasets", "Tables", "Fields",
                    "Domains", "Domain Values", "Relationships", "Anno Feature Classes", "Anno Classes", "Subtypes", "Field Subtypes",
                    "GN Junction Rules", "GN Edge Rules", "Table Model Names", "Field Model Names", "Table Programs", "Field Programs",
                    "Indexes" }, Workbooks.SheetNames(wb));
                // NPOI reports LastCellNum as -1 for a row with no cells, so for this store the
                // Errors sheet's first row is empty, not even a header.
                Assert.Equal(-1, wb.GetSheet("Errors").GetRow(0).LastCellNum);
                Assert.Equal(new[] { "Electric" }, Workbooks.Column(wb, "Feature Datasets", "Name"));
                // The Tables sheet lists Inspection, Pole and PriOH in name order; the annotation
                // class PoleAnno and the orphan junction class ElecNet_Junctions are not among
                // them.
                Assert.Equal(new[] { "Inspection", "Pole", "PriOH" }, Workbooks.Column(wb, "Tables", "Name"));
                // Field rows keep the store's declaration order, Pole's fields before
                // Inspection's, rather than being sorted like the Tables sheet.
                Assert.Equal(new[] { "Pole.SUBTYPECD", "Pole.MATERIAL", "Pole.HEIGHT", "Inspection.NOTE", "Inspection.POLEOID" },
                    Workbooks.Rows(wb, "Fields").Select(w => w["Table"] + "." + w["Field Name"]));
                Assert.Equal(new[] { "Height:Range", "Material:Coded Value" }, Workbooks.Rows(wb, "Domains").Select(w => w["Domain Name"] + ":" + w["Type"]));
                // S comes before W here although the store declares W first.
                Assert.Equal(new[] { "S=Steel", "W=Wood" }, Workbooks.Rows(wb, "Domain Values").Select(w => w["Code"] + "=" + w["Description"]));
                Assert.Equal(new[] { "PoleHasAnno", "PoleInspection" }, Workbooks.Column(wb, "Relationships", "Name"));
                Assert.Equal(new[] { "PoleAnno" }, Workbooks.Column(wb, "Anno Feature Classes", "Name"));
                Assert.Equal(new[] { "Default" }, Workbooks.Column(wb, "Anno Classes", "Class Name"));
                Assert.Equal(new[] { "1=Wood" }, Workbooks.Rows(wb, "Subtypes").Select(w => w["Subtype Code"] + "=" + w["Description"]));
                Assert.Equal(8, Workbooks.Rows(wb, "Field Subtypes").Count);
                Assert.Equal(new[] { "Pole:PriOH" }, Workbooks.Rows(wb, "GN Junction Rules").Select(w => w["Junction Feature Class"] + ":" + w["Edge Feature Class"]));
                Assert.Equal(new[] { "PriOH:PriOH:Pole" }, Workbooks.Rows(wb, "GN Edge Rules").Select(w => w["From Edge Feature Class"] + ":" + w["To Edge Feature Class"] + ":" + w["Junction Feature Class"]));
                Assert.Equal(new[] { "IX_MATERIAL" }, Workbooks.Column(wb, "Indexes", "Index Name"));
                // These four sheets exist, as the sheet-name check shows, but hold no rows with
                // any non-empty cell for a store without model names or programs.
                foreach (var empty in new[] { "Table Model Names", "Field Model Names", "Table Programs", "Field Programs" })
                    Assert.Empty(Workbooks.Rows(wb, empty));
            }
        }

        [Fact]
        public void StartRefusesUnknownProcessorsAndUnsupportedModes()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                Assert.Equal(1, Start.Run(out string unknown, "run", project.Name, "No Such Report"));
                Assert.Contains("No processor named No Such Report", unknown);
                // The secondary database is this same project, so the refusal comes from the mode
                // itself and not from a missing secondary.
                Assert.Equal(1, Start.Run(out string mode, "run", project.Name, "Anomaly Report", "--mode", "CompareDBtoDB", "--secondary", project.Name));
                Assert.Contains("does not run in mode CompareDBtoDB", mode);
            }
        }
    }
}
