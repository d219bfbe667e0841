using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SelviTix.Modeler;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.Readers;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;
using ESRI.ArcGIS.Geodatabase;
using Xunit;

namespace Modeler.Tests
{
    public static class Stores
    {
        /// <summary>
        /// Two feature classes and a table in and beside a feature dataset, a subtype, a coded and
        /// a range domain, an index, a feature-linked annotation class, two relationship classes
        /// and a geometric network with an edge rule and a junction rule.
        /// </summary>
        public const string Electric = @"<geodatabase>
  <codedValueDomain name=""Material"" type=""String"" description=""Pole material"">
    <code value=""W"" name=""Wood""/><code value=""S"" name=""Steel""/>
  </codedValueDomain>
  <rangeDomain name=""Height"" type=""Double"" min=""0"" max=""200"" description=""Pole height""/>
  <featureDataset name=""Electric"">
    <spatialReference wkid=""2230"">PROJCS[""NAD_1983_StatePlane_California_VI_FIPS_0406_Feet"",GEOGCS[""GCS_North_American_1983""]]</spatialReference>
    <featureClass name=""Pole"" alias=""Utility Pole"" shapeType=""Point"" featureType=""SimpleJunction"">
      <field name=""SUBTYPECD"" type=""SmallInteger""/>
      <field name=""MATERIAL"" type=""String"" length=""1"" domain=""Material""/>
      <field name=""HEIGHT"" type=""Double"" domain=""Height"" default=""40""/>
      <subtypes field=""SUBTYPECD"" default=""1"">
        <subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype>
      </subtypes>
      <index name=""IX_MATERIAL"" fields=""MATERIAL""/>
      <row SUBTYPECD=""1"" MATERIAL=""W"" HEIGHT=""45.5""/>
    </featureClass>
    <featureClass name=""PriOH"" shapeType=""Polyline"" featureType=""ComplexEdge""/>
    <featureClass name=""ElecNet_Junctions"" shapeType=""Point"" featureType=""SimpleJunction""/>
    <featureClass name=""PoleAnno"" featureType=""Annotation"">
      <annotation linkedClass=""Pole"" referenceScale=""1200"" units=""Feet"">
        <symbol id=""0"" name=""Default"" font=""Arial"" size=""10"" color=""255,0,0"" mask=""Halo"" maskSize=""1.5""/>
        <labelClass name=""Default"" symbol=""0"" expression=""[MATERIAL]"" engine=""VBScript""/>
      </annotation>
    </featureClass>
    <relationshipClass name=""PoleHasAnno"" origin=""Pole"" destination=""PoleAnno"" cardinality=""OneToMany""
        composite=""true"" originPrimaryKey=""OBJECTID"" originForeignKey=""FEATUREID""/>
    <geometricNetwork name=""ElecNet"" orphanJunctionClass=""ElecNet_Junctions"">
      <class name=""Pole""/><class name=""PriOH""/>
      <edgeRule fromClass=""PriOH"" toClass=""PriOH"" defaultJunctionClass=""Pole"" defaultJunctionSubtype=""1"">
        <junction class=""Pole"" subtype=""1""/>
      </edgeRule>
      <junctionRule edgeClass=""PriOH"" junctionClass=""Pole"" junctionSubtype=""1"" edgeMax=""4"" default=""true""/>
    </geometricNetwork>
  </featureDataset>
  <table name=""Inspection"" alias=""Inspections"">
    <field name=""NOTE"" type=""String"" length=""200""/><field name=""POLEOID"" type=""Integer""/>
  </table>
  <relationshipClass name=""PoleInspection"" origin=""Pole"" destination=""Inspection""
      originPrimaryKey=""OBJECTID"" originForeignKey=""POLEOID""/>
</geodatabase>
";
    }

    /// <summary>
    /// A project over a file geodatabase store that the test writes, saved through the start and
    /// deleted again; its output goes to a folder of the test's own.
    /// </summary>
    public sealed class StoreProject : IDisposable
    {
        public string Name { get; } = "Test " + Guid.NewGuid().ToString("N");
        public string Folder { get; } = Start.NewFolder();
        public string Gdb => Path.Combine(Folder, "store.gdb");
        public string OutputFolder => Path.Combine(Folder, "out", Name);

        public StoreProject(string storeXml, string owner = "")
        {
            Directory.CreateDirectory(Gdb);
            File.WriteAllText(Path.Combine(Gdb, "geodatabase.xml"), storeXml);
            GDMSettings.CurrentInstance.ProjectFolder = Path.Combine(Folder, "out");
            Assert.Equal(0, Start.Run(out string output, "save-project", Name, Gdb, owner));
        }

        /// <summary>
        /// Runs a processor on this project through the start; the output must say it finished.
        /// </summary>
        public string Run(string processor, params string[] options)
        {
            return RunWithInput("", processor, options);
        }

        public string RunWithInput(string input, string processor, params string[] options)
        {
            GDMSettings.CurrentInstance.ProjectFolder = Path.Combine(Folder, "out");
            int code = Start.Run(input, out string output, new[] { "run", Name, processor }.Concat(options).ToArray());
            Assert.True(code == 0, output);
            return output;
        }

        /// <summary>
        /// Runs the spreadsheet export and gives the workbook's path.
        /// </summary>
        public string Export(params string[] options)
        {
            Run("Data Model Spreadsheet", options);
            return Path.Combine(OutputFolder, "Data Model " + Name + ".xls");
        }

        /// <summary>
        /// A copy of the exported workbook, for the test to edit and read back.
        /// </summary>
        public string ExportCopy(params string[] options)
        {
            string copy = Path.Combine(Folder, "model.xls");
            File.Copy(Export(options), copy);
            return copy;
        }

        public string StoreXml => File.ReadAllText(Path.Combine(Gdb, "geodatabase.xml"));

        public void Dispose()
        {
            Start.Run(out _, "delete-project", Name);
        }

        /// <summary>
        /// Reads a store as the start's run does, without ArcFM properties.
        /// </summary>
        public static DBRep Read(string connection, string owner)
        {
            var db = new DBRep();
            GDBReader.ReadGDB(db, new ConsoleLogger(), GDBUtils.GetWorkspace2(connection), owner, true, out IWorkspace ws, false);
            return db;
        }
    }

    /// <summary>
    /// The cells of a written workbook as text.
    /// </summary>
    public static class Workbooks
    {
        public static IWorkbook Open(string path)
        {
            using (var stream = File.OpenRead(path))
                return new HSSFWorkbook(stream);
        }

        public static IEnumerable<string> SheetNames(IWorkbook wb)
        {
            return Enumerable.Range(0, wb.NumberOfSheets).Select(wb.GetSheetName);
        }

        /// <summary>
        /// The rows under the header, each as "column=value" pairs of its non-empty cells.
        /// </summary>
        public static List<Dictionary<string, string>> Rows(IWorkbook wb, string sheetName)
        {
            ISheet sheet = wb.GetSheet(sheetName);
            IRow header = sheet.GetRow(0);
            var rows = new List<Dictionary<string, string>>();
            for (int r = 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                var cells = new Dictionary<string, string>();
                for (int c = 0; c < header.LastCellNum; c++)
                {
                    string value = row.GetCell(c)?.ToString() ?? "";
                    if (value != "") cells[header.GetCell(c).StringCellValue] = value;
                }
                if (cells.Count > 0) rows.Add(cells);
            }
            return rows;
        }

        /// <summary>
        /// Changes a saved workbook as a user would: sets cells of the first row whose key column
        /// holds the key, or adds a row when key is null.
        /// </summary>
        public static void Edit(string path, string sheetName, string keyColumn, string key, params (string Column, string Value)[] cells)
        {
            IWorkbook wb = Open(path);
            ISheet sheet = wb.GetSheet(sheetName);
            IRow header = sheet.GetRow(0);
            Func<string, int> column = name => Enumerable.Range(0, header.LastCellNum).First(c => header.GetCell(c).StringCellValue == name);
            IRow row = key == null ? sheet.CreateRow(sheet.LastRowNum + 1)
                : Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow).First(r => r?.GetCell(column(keyColumn))?.ToString() == key);
            foreach (var cell in cells)
                (row.GetCell(column(cell.Column)) ?? row.CreateCell(column(cell.Column))).SetCellValue(cell.Value);
            using (var stream = File.Create(path))
                wb.Write(stream);
        }

        public static List<string> Column(IWorkbook wb, string sheetName, string column)
        {
            return Rows(wb, sheetName).Select(w => w.TryGetValue(column, out string v) ? v : "").ToList();
        }
    }
}
