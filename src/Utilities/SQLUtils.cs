using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Utilities
{
    /// <summary>
    /// Names of database objects as SQL statements need them.
    /// </summary>
    internal static class SQLUtils
    {
        /// <summary>
        /// The name an SQL edit of a versioned table in an enterprise geodatabase goes through, so
        /// the edit reaches the versioned rows too; empty for any other table.
        /// </summary>
        public static string GetATableName(ITable table)
        {
            IDataset dataset = (IDataset)table;
            if (dataset.Workspace.Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                return "";
            if (!(table is IVersionedObject versioned) || !versioned.IsRegisteredAsVersioned)
                return "";
            return ((IVersionedView)table).VersionedViewName;
        }

        /// <summary>
        /// Names of the owner's items of the given types ("Table", "Feature Class" or
        /// "Relationship Class"), those inside feature datasets included. An empty owner gives
        /// every owner's items.
        /// </summary>
        public static IEnumerable<string> GetDatasetsOfType(IWorkspace ws, string owner, params string[] types)
        {
            var names = new List<string>();
            AddDatasetsOfType(ws, owner, types, ws.get_DatasetNames(esriDatasetType.esriDTAny), names);
            return names;
        }

        private static void AddDatasetsOfType(IWorkspace ws, string owner, string[] types, IEnumDatasetName datasets, List<string> names)
        {
            if (datasets == null) return;
            datasets.Reset();
            IDatasetName name;
            while ((name = datasets.Next()) != null)
            {
                ((ISQLSyntax)ws).ParseTableName(name.Name, out string db, out string dsOwner, out string table);
                bool ownerMatches = string.IsNullOrEmpty(owner) || owner.ToUpper() == dsOwner.ToUpper();
                if (ownerMatches && types.Contains(GetItemTypeName(name.Type)))
                    names.Add(name.Name);
                if (name.Type == esriDatasetType.esriDTFeatureDataset)
                {
                    IFeatureDatasetName fds = (IFeatureDatasetName)name;
                    AddDatasetsOfType(ws, owner, types, fds.FeatureClassNames, names);
                    AddDatasetsOfType(ws, owner, types, fds.RelationshipClassNames, names);
                    AddDatasetsOfType(ws, owner, types, fds.TableNames, names);
                }
            }
        }

        private static string GetItemTypeName(esriDatasetType type)
        {
            switch (type)
            {
                case esriDatasetType.esriDTTable: return "Table";
                case esriDatasetType.esriDTFeatureClass: return "Feature Class";
                case esriDatasetType.esriDTRelationshipClass: return "Relationship Class";
                default: return "";
            }
        }
    }
}
