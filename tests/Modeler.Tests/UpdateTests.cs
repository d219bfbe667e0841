using System.Diagnostics;
using System.IO;
using System.Linq;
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
            string model = project.ExportCopy();
            Workbooks.Edit(model, "Tables", "Name", null, ("Name", "Crew"), ("Type", "Object Class"), ("Geodatabase Table", "TRUE"));
            Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "KIND"), ("Type", "Text"), ("Length", "1"), ("Domain", "CrewKind"));
            Workbooks.Edit(model, "Fields", "Table", null, ("Table", "Crew"), ("Field Name", "HEADCOUNT"), ("Type", "Short Integer"));
            Workbooks.Edit(model, "Domains", "Domain Name", null, ("Domain Name", "CrewKind"), ("Field Type", "Text"), ("Type", "Coded Value"), ("Sort", "None"));
            Workbooks.Edit(model, "Domain Values", "Code", null, ("Domain Name", "CrewKind"), ("Code", "L"), ("Description", "Line"));
            Workbooks.Edit(model, "Fields", "Field Name", "NOTE", ("Alias", "Inspection Note"));
            Workbooks.Edit(model, "Field Subtypes", "Default Value", "W", ("Default Value", "S"));
            Workbooks.Edit(model, "Tables", "Name", "PriOH", ("Marked for Delete", "Y"));
            return model;
        }

        private static NPOI.SS.UserModel.IWorkbook Compare(StoreProject project, string model)
        {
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
                Assert.Equal(new[] { "Tables" }, Workbooks.Rows(deltas, "Summary").Where(w => w["Delta Count"] != "0").Select(w => w["Sheet"]));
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
                Assert.Equal(1, Start.Run("n\n", out string output, "run", project.Name, "Update Database", "--mode", "UpdateDBFromSS", "--spreadsheet", model));
                Assert.Contains("Cancelled", output);
                Assert.Equal(before, project.StoreXml);
            }
        }

        [Fact]
        public void UpdateFromASecondStoreGivesNewSubtypesTheirDomainsAndDefaults()
        {
            string steel = @"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype><subtype code=""2"" name=""Steel""><field name=""MATERIAL"" default=""S""/></subtype>";
            using (var project = new StoreProject(Stores.Electric))
            using (var secondary = new StoreProject(Stores.Electric.Replace(@"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype>", steel)))
            {
                project.RunWithInput("y\n", "Update Database", "--mode", "UpdateDBFromDB", "--secondary", secondary.Name);
                var subtype = StoreProject.Read(project.Gdb, "").Tables.Single(w => w.Name == "Pole").Fields.Single(w => w.Name == "MATERIAL")
                    .SubtypeProperties.Single(w => w.SubtypeCode == 2);
                Assert.Equal(("Material", "S"), (subtype.Domain.Value, subtype.DefaultValue.Value));
            }
        }

        [Fact]
        public void EditorTrackingIsTurnedOnWithTheSettingsFieldNames()
        {
            string tracked = Stores.Electric.Replace(@"<field name=""POLEOID"" type=""Integer""/>", @"<field name=""POLEOID"" type=""Integer""/>"
                + @"<field name=""CREATEUSER"" type=""String""/><field name=""CREATEDATE"" type=""Date""/><field name=""UPDATEUSER"" type=""String""/><field name=""UPDATEDATE"" type=""Date""/>");
            using (var project = new StoreProject(tracked))
            {
                string model = project.ExportCopy();
                Workbooks.Edit(model, "Tables", "Name", "Inspection", ("Editor Tracking", "TRUE"));
                Assert.Contains("Editor tracking enabled on Inspection.", project.RunWithInput("y\n", "Set Editor Tracking", "--mode", "UpdateDBFromSS", "--spreadsheet", model));
                Assert.Equal(new[] { "Inspection" }, StoreProject.Read(project.Gdb, "").Tables.Where(w => w.EditorTracking.Value).Select(w => w.Name));
                Assert.Contains(@"<editorTracking creator=""CREATEUSER"" createdAt=""CREATEDATE"" editor=""UPDATEUSER"" editedAt=""UPDATEDATE""", project.StoreXml);
            }
        }

        [Fact]
        public void GeneratedPythonParsesAndHoldsTheChanges()
        {
            using (var project = new StoreProject(Stores.Electric))
            {
                string model = EditedModel(project);
                project.Run("Generate Python", "--mode", "UpdateDBFromSS", "--spreadsheet", model);
                string script = Path.Combine(project.OutputFolder, "upgrade_python.py");
                string python = File.ReadAllText(script);
                Assert.Contains(@"gdb.addDomainWithValues(""CrewKind"",""Text"","""",[[""L"",""Line""]])", python);
                Assert.Contains(@"gdb.addTableWithFields(""Crew""", python);
                Assert.Contains(@"gdb.changeFieldAlias(""Inspection"",""NOTE"",""Inspection Note"")", python);
                Assert.Contains(@"gdb.addDefaultToField(""Pole"", ""MATERIAL"", ""S"", [1])", python);

                var compile = Process.Start(new ProcessStartInfo("python3", "-m py_compile \"" + script + "\"") { UseShellExecute = false });
                compile.WaitForExit();
                Assert.Equal(0, compile.ExitCode);
            }
        }
    }
}
