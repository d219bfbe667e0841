/*
 * Tests updating a store, either from an edited copy of its exported workbook or from a second
 * store, and generating a Python upgrade script for the same changes. EditedModel writes one set
 * of edits into an exported workbook. Compare then exports the differences between the updated
 * store and that workbook, so a test can see which edits were not applied. Updates ask for
 * confirmation on standard input: "y" applies the changes, and "n" cancels with exit code 1. Tests
 * that register a project under a new name remove it again in a finally block.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Modeler.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// A new table with two fields and a coded domain, a field alias, a subtype default and a
        /// table marked for delete.
        /// </summary>
        private static string EditedModel(StoreProject project)
        {
            // The returned path names the workbook file. It is both edited in place and passed to
            // the program as --spreadsheet.
            string model = project.ExportCopy();
            // Edit takes a sheet, a key column and a key value, then column and value pairs. Here
            // the key value is null, and these rows describe items the store does not yet have.
            Workbooks.Edit(model, "Tables", "Name", null, ("Name", "Crew"), ("Type", "Object Class"), ("Geodatabase Table", "TRUE"));
            Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "KIND"), ("Type", "Text"), ("Length", "1"), ("Domain", "CrewKind"));
            Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "HEADCOUNT"), ("Type", "Short Integer"));
            Workbooks.Edit(model, "Domains", "Domain Name", null, ("Domain Name", "CrewKind"), ("Field Type", "Text"), ("Type", "Coded Value"), ("Sort", "None"));
            Workbooks.Edit(model, "Domain Values", "Code", null, ("Domain Name", "CrewKind"), ("Code", "L"), ("Description", "Line"));
            // Here the key value selects an existing row. Only the NOTE field's alias changes.
            Workbooks.Edit(model, "Fields", "Field Name", "NOTE", ("Alias", "Inspection Note"));
            // In the store, subtype 1 of Pole gives MATERIAL the default W. Changing it to S is
            // what later appears as addDefaultToField("Pole", "MATERIAL", "S", [1]).
            Workbooks.Edit(model, "Field Subtypes", "Default Value", "W", ("Default Value", "S"));
            // The program will not delete this table itself. It prints an instruction to delete it
            // by hand and rerun.
            Workbooks.Edit(model, "Tables", "Name", "PriOH", ("Marked for Delete", "Y"));
            return model;
        }

        private static NPOI.SS.UserModel.IWorkbook Compare(StoreProject project, string model)
        {
            // CompareDBtoSS exports a workbook of deltas. Its Summary sheet holds a Delta Count
            // for each sheet, and every other sheet holds the rows that still differ.
            return Workbooks.Open(project.Export("--mode", "CompareDBtoSS", "--spreadsheet", model));
        }

        [Fact]
        public void UpdateFromAWorkbookLeavesOnlyTheTableToDeleteByHand()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = EditedModel(project);
                string output = project.RunWithInput("y\n", "Update Database", "--mode", "UpdateDBFromSS", "--spreadsheet", model);
                Assert.Contains("Updating database.", output);
                Assert.Contains("instruction: You must delete the following table(s), feature class(es), or object class(es) and rerun: PriOH.", output);

                var deltas = Compare(project, model);
                // Every edit except the delete was applied, so only the Tables sheet still has
                // deltas.
                Assert.Equal(new[] { "Tables" }, Workbooks.Rows(deltas, "Summary").Where(w => w["Delta Count"] != "0").Select(w => w["Sheet"]));
                // The one remaining row is PriOH, still marked for delete.
                Assert.Equal(new[] { "PriOH:Y" }, Workbooks.Rows(deltas, "Tables").Select(w => w["Name"] + ":" + w["Marked for Delete"]));
                Assert.Contains(@"<codedValueDomain name=""CrewKind""", project.StoreXml);
            }
        }

        [Fact]
        public void UpdateAnsweredNoLeavesTheStoreAsItWas()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = EditedModel(project), before = project.StoreXml;
                // Start.Run is called directly so the exit code can be checked. Answering "n" must
                // give exit code 1 and leave the store XML unchanged, character for character.
                Assert.Equal(1, Start.Run("n\n", out string output, "run", project.Name, "Update Database", "--mode", "UpdateDBFromSS", "--spreadsheet", model));
                Assert.Contains("Cancelled", output);
                Assert.Equal(before, project.StoreXml);
            }
        }

        [Fact]
        public void UpdateFromASecondStoreGivesNewSubtypesTheirDomainsAndDefaults()
        {
            // Adds a subtype 2, Steel, with default S next to the existing Wood subtype. The
            // secondary store therefore has one Pole subtype the primary lacks.
            string steel = @"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype><subtype code=""2"" name=""Steel""><field name=""MATERIAL"" default=""S""/></subtype>";
            using (var project = new StoreProject(Stores.Electric))
            using (var secondary = new StoreProject(Stores.Electric.Replace(@"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype>", steel)))
            {
                project.RunWithInput("y\n", "Update Database", "--mode", "UpdateDBFromDB", "--secondary", secondary.Name);
                var subtype = StoreProject.Read(project.Gdb, "").Tables.Single(w => w.Name == "Pole").Fields.Single(w => w.Name == "MATERIAL")
                    .SubtypeProperties.Single(w => w.SubtypeCode == 2);
                // The new subtype must arrive with both a domain and the default from the second
                // store, not with empty values.
                Assert.Equal(("Material", "S"), (subtype.Domain.Value, subtype.DefaultValue.Value));
            }
        }

        [Fact]
        public void EditorTrackingIsTurnedOnWithTheSettingsFieldNames()
        {
            // Adds four user and date fields to Inspection so that editor tracking has fields to
            // point at.
            string tracked = Stores.Electric.Replace(@"<field name=""POLEOID"" type=""Integer""/>", @"<field name=""POLEOID"" type=""Integer""/>"
                + @"<field name=""CREATEUSER"" type=""String""/><field name=""CREATEDATE"" type=""Date""/><field name=""UPDATEUSER"" type=""String""/><field name=""UPDATEDATE"" type=""Date""/>");
            using (var project = new StoreProject(tracked))
            {
                string model = project.ExportCopy();
                Workbooks.Edit(model, "Tables", "Name", "Inspection", ("Editor Tracking", "TRUE"));
                Assert.Contains("Editor tracking enabled on Inspection.", project.RunWithInput("y\n", "Set Editor Tracking", "--mode", "UpdateDBFromSS", "--spreadsheet", model));
                Assert.Equal(new[] { "Inspection" }, StoreProject.Read(project.Gdb, "").Tables.Where(w => w.EditorTracking.Value).Select(w => w.Name));
                // The four field names asserted here are the ones added above.
                Assert.Contains(@"<editorTracking creator=""CREATEUSER"" createdAt=""CREATEDATE"" editor=""UPDATEUSER"" editedAt=""UPDATEDATE""", project.StoreXml);
            }
        }

        [Fact]
        public void GeneratedPythonParsesAndHoldsTheChanges()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = EditedModel(project);
                // Generate Python only writes upgrade_python.py into the output folder. It needs
                // no confirmation, so Run is used without input.
                project.Run("Generate Python", "--mode", "UpdateDBFromSS", "--spreadsheet", model);
                string script = Path.Combine(project.OutputFolder, "upgrade_python.py");
                string python = File.ReadAllText(script);
                Assert.Contains(@"gdb.addDomainWithValues(""CrewKind"",""Text"","""",[[""L"",""Line""]])", python);
                Assert.Contains(@"gdb.addTableWithFields(""Crew""", python);
                Assert.Contains(@"gdb.changeFieldAlias(""Inspection"",""NOTE"",""Inspection Note"")", python);
                Assert.Contains(@"gdb.addDefaultToField(""Pole"", ""MATERIAL"", ""S"", [1])", python);

                // Needs python3 on the PATH. py_compile checks only that the script parses, and
                // exit code 0 means it does.
                var compile = Process.Start(new ProcessStartInfo("python3", "-m py_compile \"" + script + "\"") { UseShellExecute = false });
                compile.WaitForExit();
                Assert.Equal(0, compile.ExitCode);
            }
        }

        [Fact]
        public void UpdateFromASecondStoreTakesRangeLimitsHalosAndLabelClassSymbols()
        {
            // The second store raises Height's max from 200 to 200.5 and changes its description.
            // It also adds a Span range domain, plus a symbol with id 3 and a label class that
            // refers to it.
            string secondary = Stores.Electric.Replace(@"max=""200"" description=""Pole height""", @"max=""200.5"" description=""Pole height in feet""")
                .Replace(@"<rangeDomain name=""Height""", @"<rangeDomain name=""Span"" type=""Double"" min=""0.5"" max=""10.5""/><rangeDomain name=""Height""")
                .Replace(@"engine=""VBScript""/>", @"engine=""VBScript""/><symbol id=""3"" name=""Big"" font=""Courier"" size=""14""/><labelClass id=""1"" name=""Big"" symbol=""3"" expression=""[HEIGHT]""/>");
            // The primary store has its halo removed, so the update must bring the halo back from
            // the second store.
            using (var project = new StoreProject(Stores.Electric.Replace(@"mask=""Halo"" maskSize=""1.5""", @"mask=""None""")))
            using (var second = new StoreProject(secondary))
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                try
                {
                    // de-DE writes 0.5 as "0,5". The asserts below expect "0.5" and "200.5", so
                    // the script must be written independently of the current culture.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    project.Run("Generate Python", "--mode", "UpdateDBFromDB", "--secondary", second.Name);
                }
                finally
                {
                    // Restored in finally so that later tests, which run one at a time on this
                    // thread, keep the original culture.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                string python = File.ReadAllText(Path.Combine(project.OutputFolder, "upgrade_python.py"));
                Assert.Contains(@"gdb.addRangeDomain(""Span"","""",""Double"",0.5,10.5)", python);
                // The minimum 0 is kept from the existing domain, and only the maximum becomes
                // 200.5.
                Assert.Contains(@"gdb.setRangeDomainValue(""Height"",0,200.5)", python);

                project.RunWithInput("y\n", "Update Database", "--mode", "UpdateDBFromDB", "--secondary", second.Name);
                string store = project.StoreXml;
                Assert.Contains(@"<rangeDomain name=""Height"" type=""Double"" description=""Pole height in feet"" min=""0"" max=""200.5""", store);
                Assert.Contains(@"<symbol id=""0"" name=""Default"" font=""Arial"" size=""10"" color=""255,0,0"" mask=""Halo"" maskSize=""1.5""", store);
                Assert.Contains(@"<symbol id=""1"" name=""Big"" font=""Courier"" size=""14""", store);
                // Symbol 3 of the second store arrives as symbol 1. The label class's reference
                // follows it, so symbol="3" becomes symbol="1".
                Assert.Contains(@"<labelClass id=""1"" name=""Big"" symbol=""1""", store);
            }
        }

        [Fact]
        public void UpdateWithoutAnOwnerTakesTheOwnedTablesAndAnnotationOfASecondStore()
        {
            // The project name is made unique with a GUID because projects are saved in a registry
            // that all tests share.
            string folder = Start.NewFolder(), sde = Path.Combine(folder, "gis.sde"), name = "Test " + System.Guid.NewGuid().ToString("N");
            // Every name in this store carries the owner prefix GIS.
            File.WriteAllText(Path.Combine(folder, "store.xml"), @"<geodatabase><table name=""GIS.Inspection"" alias=""Inspection Visits""><field name=""NOTE"" type=""String"" length=""200""/><field name=""POLEOID"" type=""Integer""/></table>"
                + @"<featureClass name=""GIS.NoteAnno"" featureType=""Annotation""><annotation><symbol id=""0""/><labelClass expression=""[TEXTSTRING]""/></annotation></featureClass></geodatabase>");
            // The connection file points STORE at store.xml in the same folder.
            File.WriteAllText(sde, "DBCLIENT=oracle\nINSTANCE=gis\nUSER=GIS\nSTORE=store.xml\n");
            using (var project = new StoreProject(Stores.Electric))
            {
                try
                {
                    // Saves the connection as a named project with owner GIS, so the update can
                    // name it as --secondary.
                    Assert.Equal(0, Start.Run(out _, "save-project", name, sde, "GIS"));
                    project.RunWithInput("y\n", "Update Database", "--mode", "UpdateDBFromDB", "--secondary", name);
                    // After the update, tables appear without the GIS. prefix, keeping the alias
                    // from the second store.
                    Assert.Contains(@"<table name=""Inspection"" alias=""Inspection Visits""", project.StoreXml);
                    Assert.Contains(@"<featureClass name=""NoteAnno""", project.StoreXml);
                }
                finally
                {
                    // Runs even when an assert fails, so the shared registry is not left holding
                    // this project.
                    Start.Run(out _, "delete-project", name);
                }
            }
        }

        [Fact]
        public void AFailedNetworkRuleLeavesTheRulesAsTheyWere()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = project.ExportCopy();
                // Uses the edge class PriOH as a junction class, which the update must reject.
                Workbooks.Edit(model, "GN Edge Rules", "Geometric Network", null, ("Geometric Network", "ElecNet"),
                    ("From Edge Feature Class", "PriOH"), ("To Edge Feature Class", "PriOH"), ("Junction Feature Class", "PriOH"));
                // The failure must give a nonzero exit code, not a partial success.
                Assert.NotEqual(0, Start.Run("y\n", out string output, "run", project.Name, "Update Database", "--mode", "UpdateDBFromSS", "--spreadsheet", model));
                Assert.Contains("PriOH is not a junction class", output);
                // Both existing rules are still in the store, so the failed change did not remove
                // them.
                Assert.Contains(@"<junctionRule edgeClass=""PriOH""", project.StoreXml);
                Assert.Contains(@"<edgeRule fromClass=""PriOH""", project.StoreXml);
            }
        }
    }
}
