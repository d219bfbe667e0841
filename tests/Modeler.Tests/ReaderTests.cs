/*
 * Tests of reading a store into a DBRep through StoreProject.Read, which calls GDBReader.ReadGDB
 * as the start's run does, and of GeoNetReader reading edge rules straight from an opened
 * geometric network. Most tests build a variant of the Electric store by string replacement on its
 * XML before the project is created. The replaced fragment must match the Electric text exactly,
 * or Replace changes nothing and the test runs on the unchanged store. The cases cover owner
 * filtering for a connection file, per-subtype domains and defaults, relationship keys and types,
 * and network edge and junction rules.
 */
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.Readers;
using SelviTix.Modeler.Core.Utilities;
using Xunit;

namespace Modeler.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void SdeReadSkipsDatasetsOfAnotherOwner()
        {
            string folder = Start.NewFolder();
            // Names in this store carry an owner prefix; only GIS.Mine belongs to the owner GIS
            // that the read below asks for.
            File.WriteAllText(Path.Combine(folder, "store.xml"),
                @"<geodatabase><table name=""GIS.Mine""/><table name=""OTHER.Theirs""/><featureDataset name=""OTHER.Network""><featureClass name=""OTHER.Line"" shapeType=""Polyline""/></featureDataset></geodatabase>");
            string sde = Path.Combine(folder, "gis.sde");
            // The connection file is key=value lines, and its STORE line names the XML written
            // beside it.
            File.WriteAllText(sde, "DBCLIENT=oracle\nINSTANCE=gis\nUSER=GIS\nSTORE=store.xml\n");

            var db = StoreProject.Read(sde, "GIS");
            // The table comes back as "Mine" without its "GIS." prefix, and OTHER's table and its
            // whole feature dataset, feature class included, are left out.
            Assert.Equal(new[] { "Mine" }, db.Tables.Select(w => w.Name));
            Assert.Empty(db.FeatureDatasets);
        }

        [Fact]
        public void SubtypesTakeTheirOwnDomainsAndDefaultsElseTheFields()
        {
            // Adds a subtype 2, Steel, whose HEIGHT entry sets an empty domain and a default of
            // 60; subtype 1 stays as the Electric store declares it.
            var store = new StoreProject(Stores.Electric.Replace(
                @"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype>",
                @"<subtype code=""1"" name=""Wood""><field name=""MATERIAL"" default=""W""/></subtype><subtype code=""2"" name=""Steel""><field name=""HEIGHT"" domain="""" default=""60""/></subtype>"));
            using (store)
            {
                var pole = StoreProject.Read(store.Gdb, "").Tables.Single(w => w.Name == "Pole");
                var height = pole.Fields.Single(w => w.Name == "HEIGHT").SubtypeProperties.ToDictionary(w => w.SubtypeCode);
                var material = pole.Fields.Single(w => w.Name == "MATERIAL").SubtypeProperties.ToDictionary(w => w.SubtypeCode);

                // Besides one entry per declared subtype, HEIGHT carries an entry keyed -1.
                Assert.Equal(new[] { -1, 1, 2 }, height.Keys.OrderBy(w => w));
                // Subtype 1 says nothing about HEIGHT, so it takes the field's own domain Height
                // and default 40.
                Assert.Equal(("Height", "40"), (height[1].Domain.Value, height[1].DefaultValue.Value));
                // Subtype 2's empty domain attribute is kept as an empty domain instead of falling
                // back to Height, while its default 60 replaces the field's 40.
                Assert.Equal(("", "60"), (height[2].Domain.Value, height[2].DefaultValue.Value));
                Assert.Equal(("Material", "W"), (material[1].Domain.Value, material[1].DefaultValue.Value));
                // Subtype 2 says nothing about MATERIAL, so the domain falls back to Material, but
                // the default stays empty because the field declares none.
                Assert.Equal(("Material", ""), (material[2].Domain.Value, material[2].DefaultValue.Value));
            }
        }

        [Fact]
        public void RelationshipsKeepTheirKeysCardinalityAndType()
        {
            using (var store = new StoreProject(Stores.Electric))
            {
                var rels = StoreProject.Read(store.Gdb, "").Relationships.ToDictionary(w => w.Name);
                var inspection = rels["PoleInspection"];
                Assert.Equal(("Pole", "Inspection", "OBJECTID", "POLEOID"), (inspection.OriginTable.Value, inspection.DestinationTable.Value, inspection.OriginPrimaryKey.Value, inspection.OriginForeignKey.Value));
                // PoleInspection declares neither cardinality nor composite and reads as SIMPLE
                // and 1-M; it sits outside any feature dataset, so its FeatureDataset value may be
                // null, hence the ?? "".
                Assert.Equal(("SIMPLE", "1-M", ""), (inspection.RelationshipType.Value, inspection.Cardinality.Value, inspection.FeatureDataset.Value ?? ""));
                // composite="true" reads as COMPOSITE, and a relationship declared inside Electric
                // reports that dataset's name.
                Assert.Equal(("COMPOSITE", "Electric"), (rels["PoleHasAnno"].RelationshipType.Value, rels["PoleHasAnno"].FeatureDataset.Value));
            }
        }

        [Fact]
        public void NetworkRulesKeepTheirJunctionsAndCardinalities()
        {
            // Adds a second junction to the one edge rule: ElecNet_Junctions, with no subtype.
            var store = new StoreProject(Stores.Electric.Replace(@"<junction class=""Pole"" subtype=""1""/>",
                @"<junction class=""Pole"" subtype=""1""/><junction class=""ElecNet_Junctions""/>"));
            using (store)
            {
                var db = StoreProject.Read(store.Gdb, "");
                // One edge rule yields one row per junction, in declared order. Only the Pole row,
                // matching the rule's default junction class and subtype, is flagged default, and
                // the junction without a subtype reads as subtype 0.
                Assert.Equal(new[] { "PriOH/PriOH via Pole 1 default", "PriOH/PriOH via ElecNet_Junctions 0" },
                    db.GNEdgeRules.Select(w => w.FromEdgeFeatureClass + "/" + w.ToEdgeFeatureClass + " via " + w.JunctionFeatureClass + " " + w.JunctionSubtypeCode + (w.Default.Value ? " default" : "")));
                var junctionRule = db.GNJunctionRules.Single();
                Assert.Equal(("ElecNet", "Pole", 1, "PriOH"), (junctionRule.GeometricNetwork, junctionRule.JunctionFeatureClass, junctionRule.JunctionSubtypeCode, junctionRule.EdgeFeatureClass));
                // The junction rule declares only edgeMax="4" and default="true"; the other bounds
                // come out as MinE 0, MinJ 0 and MaxJ 1.
                Assert.Equal((0, 4, 0, 1, true), (junctionRule.MinE.Value, junctionRule.MaxE.Value, junctionRule.MinJ.Value, junctionRule.MaxJ.Value, junctionRule.Default.Value));
            }
        }

        [Fact]
        public void EdgeRuleBetweenTwoEdgeClassesIsReadOnceFromItsFromEnd()
        {
            // Points the edge rule's to-class at a new class PriUG, adds PriUG to the network, and
            // declares it in Electric as a SimpleEdge ahead of PriOH.
            var store = new StoreProject(Stores.Electric.Replace(@"toClass=""PriOH""", @"toClass=""PriUG""")
                .Replace(@"<class name=""PriOH""/>", @"<class name=""PriOH""/><class name=""PriUG""/>")
                .Replace(@"<featureClass name=""PriOH""", @"<featureClass name=""PriUG"" shapeType=""Polyline"" featureType=""SimpleEdge""/><featureClass name=""PriOH"""));
            using (store)
            {
                var fds = ((IFeatureWorkspace)GDBUtils.GetWorkspace2(store.Gdb)).OpenFeatureDataset("Electric");
                // Reads the rules directly through GeoNetReader rather than through Read; index 0
                // is the only network in the Electric dataset.
                var rules = GeoNetReader.GetEdgeRules(((INetworkCollection)fds).get_GeometricNetwork(0));
                // The rule joins two different classes but yields a single row, from PriOH to
                // PriUG, not a second one from PriUG's end; neither class has subtypes, so both
                // codes are 0.
                Assert.Equal(new[] { "PriOH 0/PriUG 0 via Pole 1" },
                    rules.Select(w => w.FromEdgeFeatureClass + " " + w.FromEdgeSubtypeCode + "/" + w.ToEdgeFeatureClass + " " + w.ToEdgeSubtypeCode + " via " + w.JunctionFeatureClass + " " + w.JunctionSubtypeCode));
            }
        }
    }
}
