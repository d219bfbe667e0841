/*
 * Tests of the start's settings and project commands and of GDMProject's stored project list,
 * including projects kept under an older registry key and the information line built from an SDE
 * connection file. Settings and projects are per-user state that outlives a test. The settings
 * test therefore saves its starting values back in a finally block, and the project tests delete
 * the projects they create. Projects are created through Start.Run and checked through
 * GDMProject.Projects, so both paths must see the same store.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Config;
using Xunit;

namespace Modeler.Tests
{
    public class StartTests
    {
        [Fact]
        public void SettingsChangedByTheStartAreReadBackByNewSettings()
        {
            // This snapshot is saved back in the finally block, undoing the start's changes.
            var before = new GDMSettings();
            try
            {
                // The settings command takes Key=Value pairs, and its output lists them.
                Assert.Equal(0, Start.Run(out string output, "settings", "EditorField=EDITED_BY", "ExportRequiredFields=true"));
                Assert.Contains("EditorField=EDITED_BY", output);

                // A new instance reads the saved settings, so this shows the start persisted them.
                // CreatorField staying equal shows that only the named keys changed.
                var after = new GDMSettings();
                Assert.Equal("EDITED_BY", after.EditorField);
                Assert.True(after.ExportRequiredFields);
                Assert.Equal(before.CreatorField, after.CreatorField);
            }
            finally
            {
                before.Save();
                // Nulling the static _settings drops whatever this test left in that field.
                GDMSettings._settings = null;
            }
        }

        [Fact]
        public void ProjectIsSavedListedWithItsInformationAndDeleted()
        {
            string gdb = Path.Combine(Start.NewFolder(), "demo.gdb");
            // An existing, empty folder named .gdb is enough for save-project to succeed here.
            Directory.CreateDirectory(gdb);
            string name = "Test " + Guid.NewGuid();

            Assert.Equal(0, Start.Run(out _, "save-project", name, gdb, ""));
            Assert.Equal(0, Start.Run(out string listed, "projects"));
            // Each listed project starts its own line with the name, followed by its information,
            // such as "File Geodatabase @ <path>".
            Assert.Contains(name + Environment.NewLine, listed);
            Assert.Contains("File Geodatabase @ " + gdb, listed);

            Assert.Equal(0, Start.Run(out _, "delete-project", name));
            Assert.DoesNotContain(GDMProject.Projects, w => w.Name == name);
        }

        [Fact]
        public void StartRefusesMissingArgumentsAndPathsThatAreNoGeodatabase()
        {
            // Too few arguments give exit code 2 and the usage text.
            Assert.Equal(2, Start.Run(out string usage, "save-project", "x"));
            Assert.Contains("Usage:", usage);
            // A .gdb path that does not exist is refused, and no project is saved under that name.
            Assert.NotEqual(0, Start.Run(out _, "save-project", "Test refused", Path.Combine(Start.NewFolder(), "none.gdb"), ""));
            Assert.DoesNotContain(GDMProject.Projects, w => w.Name == "Test refused");
        }

        [Fact]
        public void ProjectsOfTheOlderKeyMoveToTheNewOne()
        {
            string id = Guid.NewGuid().ToString("b");
            // Writes a project straight under the older key, with a braced GUID as its subkey
            // name.
            using (var old = Registry.CurrentUser.CreateSubKey(@"Software\OBLAVO\DataModelArchitect\Projects\" + id))
            {
                old.SetValue("Name", "Test moved");
                old.SetValue("DatabaseConnection", "old.gdb");
                old.SetValue("Owner", "");
            }

            // Reading Projects performs the move, after which the whole older DataModelArchitect
            // key is gone and the project keeps its connection path.
            var moved = GDMProject.Projects.Single(w => w.Name == "Test moved");
            try
            {
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\OBLAVO\DataModelArchitect"));
                Assert.Contains(GDMProject.Projects, w => w.Name == "Test moved" && w.DatabaseConnectionPath == "old.gdb");
            }
            finally
            {
                moved.Delete();
            }
        }

        [Fact]
        public void SdeInformationNamesClientServerSchemaAndUser()
        {
            string folder = Start.NewFolder();
            string named = Path.Combine(folder, "named.sde"), other = Path.Combine(folder, "other.sde");
            File.WriteAllText(named, "DBCLIENT=oracle\nINSTANCE=sde:oracle11g:gis\nUSER=EDITOR\n");
            // This file has no DBCLIENT, uses OSA authentication, and gives the server in
            // DB_CONNECTION_PROPERTIES, while its INSTANCE line goes unused.
            File.WriteAllText(other, "INSTANCE=ignored\nDB_CONNECTION_PROPERTIES=gisserver\nAUTHENTICATION_MODE=OSA\n");

            var nl = Environment.NewLine;
            // The oracle client gives "Oracle Database @" with the INSTANCE value, the owner gives
            // "GIS schema", and USER gives the connecting user.
            Assert.Equal("Oracle Database @ sde:oracle11g:gis" + nl + "GIS schema" + nl + "Connecting as EDITOR",
                new GDMProject { DatabaseConnectionPath = named, Owner = "GIS" }.GetProjectInformation());
            // Without DBCLIENT the database is "Enterprise Database", named by
            // DB_CONNECTION_PROPERTIES, and OSA means the logged-in user connects.
            Assert.Equal("Enterprise Database @ gisserver" + nl + "GIS schema" + nl + "Connecting as the logged in user",
                new GDMProject { DatabaseConnectionPath = other, Owner = "GIS" }.GetProjectInformation());
        }
    }
}
