/*
 * Helpers for geodatabase workspaces: checking schema ownership, forming a dataset's SQL name,
 * finding a workspace name through a catalog, and checking or opening a workspace from a path. The
 * three path methods share one rule. A path ending in .sde is a connection file, and a leading
 * "Database Connections\" is swapped for the per-user ArcCatalog folder under application data,
 * named from the active runtime's product and version. A .gdb path is a folder and a .mdb path is
 * a file. Extension checks ignore case, but the "Database Connections\" prefix check does not.
 */
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SelviTix.Modeler.Core.Utilities
{
    public class GDBUtils
    {
        /// <summary>
        /// Static, so one list is shared by every caller in the process.
        /// </summary>
        public static List<IWorkspace> _AllWorkspacesOpened = new List<IWorkspace>();

        #region Public Methods

        /// <summary>
        /// Local and file-system workspaces always count as owned. For a database connection, the
        /// schema must match the connected user ignoring case, so "gis" against "GIS" gives true.
        /// </summary>
        public static bool IsSchemaOwner(string schemaName, IWorkspace workspace)
        {
            //If the workspace is a file or personal GDB, then yes
            if (workspace.Type == esriWorkspaceType.esriLocalDatabaseWorkspace || workspace.Type == esriWorkspaceType.esriFileSystemWorkspace)
                return true;

            IDatabaseConnectionInfo2 dbInfo = (IDatabaseConnectionInfo2)workspace;

            if (schemaName.ToUpper() == dbInfo.ConnectedUser.ToUpper())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the name unchanged for non-database workspaces and for database systems other
        /// than SQL Server. On SQL Server the database part is dropped, so a name parsed into
        /// catalog "db", schema "dbo" and table "roads" becomes "dbo.roads".
        /// </summary>
        public static string GetDatasetSqlName(IDataset dataset)
        {
            IWorkspace workSpace = dataset.Workspace;

            //If it is not a database connection, just return the dataset name
            if (!(workSpace is IDatabaseConnectionInfo2))
                return dataset.Name;

            IDatabaseConnectionInfo3 dbInfo = workSpace as IDatabaseConnectionInfo3;

            //If it is a SQL Server database, return the qualified name
            if (dbInfo.ConnectionDBMS == esriConnectionDBMS.esriConnectionDBMS_SQLServer)
            {
                ISQLSyntax syntax = (ISQLSyntax)workSpace;
                // ParseTableName splits the fully qualified name into its three parts; the catalog
                // part is not used.
                syntax.ParseTableName(dataset.Name, out string catalog, out string schema, out string table);

                return schema + "." + table;
            }

            return dataset.Name;
        }

        /// <summary>
        /// Resolves the path through a catalog object created by ProgID and takes the workspace
        /// name from the database object it finds. An exception, an unknown path, or an object that
        /// is neither a database nor an enumeration all give null.
        /// </summary>
        public static IWorkspaceName GetWorkspaceName(string path)
        {
            IGxCatalog gxCatalog = null;
            try
            {
                // Create a Catalog
                Type factoryType = Type.GetTypeFromProgID("esriCatalogUI.GxCatalog");
                object catalog = Activator.CreateInstance(factoryType);
                gxCatalog = catalog as IGxCatalog;

                // Get the object
                int pathsLength;
                object gxObject = gxCatalog.GetObjectFromFullName(path, out pathsLength);

                if (gxObject == null)
                {
                    return null;
                }

                IGxDatabase gxDb = null;

                if (gxObject is IGxDatabase)
                {
                    gxDb = (IGxDatabase)gxObject;
                }
                else if (gxObject is IEnumGxObject)
                {
                    IEnumGxObject enumGxObj = (IEnumGxObject)gxObject;
                    enumGxObj.Reset();
                    // When the path matches several objects, only the first is used. If that
                    // object is not a database, the cast throws and the catch returns null.
                    gxDb = (IGxDatabase)enumGxObj.Next();
                }
                else
                {
                    return null;
                }

                // Get the name
                return gxDb.WorkspaceName;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Release the comobj on every path
                if (gxCatalog != null)
                    Marshal.ReleaseComObject(gxCatalog);
            }
        }


        /// <summary>
        /// Reports whether the database named by the path exists, and returns the resolved path and
        /// workspace type through the out parameters. "Database Connections\x.sde" resolves to the
        /// ArcCatalog folder under application data with a remote type. A .gdb or .mdb path is kept
        /// as given with a local type. Any other extension gives an empty path, a local type and
        /// false.
        /// </summary>
        public static bool GetWorkspaceProperties(string path, out string fullPath, out esriWorkspaceType wsType)
        {
            IWorkspaceFactory wsFact = null;
            if (path.ToLower().EndsWith(".sde"))
            {
                wsFact = new SdeWorkspaceFactoryClass();
                if (path.StartsWith(@"Database Connections\"))
                {
                    string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var instance = ESRI.ArcGIS.RuntimeManager.ActiveRuntime;
                    // Builds AppData\ESRI\<product><version>\ArcCatalog; the product name and
                    // version are joined with no separator.
                    string connectionsPath = Path.Combine(Path.Combine(Path.Combine(appDataFolder, "ESRI"), instance.Product.ToString() + instance.Version), "ArcCatalog");

                    // Replace swaps every occurrence of the text, not only the leading one.
                    path = path.Replace("Database Connections", connectionsPath);
                    fullPath = path;
                    wsType = esriWorkspaceType.esriRemoteDatabaseWorkspace;
                    return File.Exists(path);
                }

                fullPath = path;
                wsType = esriWorkspaceType.esriRemoteDatabaseWorkspace;
                return File.Exists(path);

            }
            else if (path.ToLower().EndsWith(".gdb") || (path.ToLower().EndsWith(".mdb")))
            {
                fullPath = path;
                wsType = esriWorkspaceType.esriLocalDatabaseWorkspace;
                if (path.ToLower().EndsWith(".gdb"))
                {
                    // A file geodatabase is a folder, so its existence is checked as a directory,
                    // while a personal .mdb database is checked as a single file.
                    return Directory.Exists(path);
                }
                else if (path.ToLower().EndsWith(".mdb"))
                {
                    return File.Exists(path);
                }
            }
            fullPath = "";
            wsType = esriWorkspaceType.esriLocalDatabaseWorkspace;
            return false;
        }

        /// <summary>
        /// Applies the same path substitution and existence checks as GetWorkspaceProperties,
        /// returning only the true or false result.
        /// </summary>
        public static bool ValidWorkspacePath(string path)
        {

            IWorkspaceFactory wsFact = null;
            if (path.ToLower().EndsWith(".sde"))
            {
                wsFact = new SdeWorkspaceFactoryClass();
                if (path.StartsWith(@"Database Connections\"))
                {
                    string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var instance = ESRI.ArcGIS.RuntimeManager.ActiveRuntime;
                    string connectionsPath = Path.Combine(Path.Combine(Path.Combine(appDataFolder, "ESRI"), instance.Product.ToString() + instance.Version), "ArcCatalog");

                    path = path.Replace("Database Connections", connectionsPath);
                }
                return File.Exists(path);
            }
            else if (path.ToLower().EndsWith(".gdb") || (path.ToLower().EndsWith(".mdb")))
            {
                if (path.ToLower().EndsWith(".gdb"))
                {
                    return Directory.Exists(path);
                }
                else if (path.ToLower().EndsWith(".mdb"))
                {
                    return File.Exists(path);
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses a workspace factory by extension and opens the path with it, after the same
        /// connection-folder substitution for .sde paths. Any other extension leaves wsFact null,
        /// so the open call throws NullReferenceException instead of returning null.
        /// </summary>
        public static IWorkspace GetWorkspace2(string path)
        {
            IWorkspaceFactory wsFact = null;
            if (path.ToLower().EndsWith(".sde"))
            {
                wsFact = new SdeWorkspaceFactoryClass();
                if (path.StartsWith(@"Database Connections\"))
                {
                    string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var instance = ESRI.ArcGIS.RuntimeManager.ActiveRuntime;
                    string connectionsPath = Path.Combine(Path.Combine(Path.Combine(appDataFolder, "ESRI"), instance.Product.ToString() + instance.Version), "ArcCatalog");

                    path = path.Replace("Database Connections", connectionsPath);
                }
            }
            else if (path.ToLower().EndsWith(".gdb") || (path.ToLower().EndsWith(".mdb")))
            {
                if (path.ToLower().EndsWith(".gdb"))
                {
                    wsFact = new FileGDBWorkspaceFactoryClass();
                }
                else if (path.ToLower().EndsWith(".mdb"))
                {
                    wsFact = new AccessWorkspaceFactoryClass();
                }
            }

            // The second argument is the parent window handle for any connection prompt; zero
            // passes none.
            return wsFact.OpenFromFile(path, 0);
        }

        #endregion Public Methods
        
    }
}
