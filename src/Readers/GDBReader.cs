/*
 * Reads the schema of a geodatabase workspace into a DBRep model: tables, feature classes,
 * annotation classes, relationship classes, feature datasets, domains, spatial references,
 * indexes, subtypes, geometric network rules, and optionally ArcFM properties and model names.
 * ReadGDB walks the workspace's dataset names, filters them by schema owner, skips attachment and
 * orphan junction datasets, and hands each to a Load method. Each Load method finds or creates a
 * rep by case-insensitive unqualified name and pushes every property through UpdateValue. The
 * baseRead flag selects one of two modes over the same DBRep: a base read marks items
 * ExistsInSource, while a later non-base read marks unseen items IsNew, asks for change detection
 * on items already present, and flags items no longer found as IsMissingFromTarget. ReadGDBArcFM
 * is a separate pass that only adds ArcFM data to tables ReadGDB has already put in the DBRep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Carto;

using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;
using SelviTix.MMInterfaces;
using SelviTix.Modeler.Core.Mappings;
using SelviTix.Modeler.Core;
using SelviTix.Modeler.Core.Readers;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geoprocessing;

namespace SelviTix.Modeler.Core.Readers
{
    /// <summary>
    /// Holds no per-read state of its own: everything read is written into the DBRep passed in, and
    /// the static members are fixed lookups and helpers.
    /// </summary>
    public class GDBReader
    {
        //Reads a GDB
        public static void ReadGDB(DBRep db, ILogger logger, IWorkspace ws, string schemaOwner, bool baseRead, out IWorkspace workspace, bool readArcFMProperties = true, bool readGNProperties = true)
        {
            // The schemaOwner filter compares upper-cased owners, so schemaOwner must be non-null
            // whenever the workspace reports dataset owners. A dataset whose parsed owner is empty
            // passes the filter whatever schemaOwner is.
            logger.AddDebug("Reading ArcFM Properties: " + readArcFMProperties.ToString());
            // The out parameter just hands the input workspace back to the caller unchanged.
            workspace = ws;

            //Set DB Props
            if (baseRead)
                db.ConnectionName = Utils.GetWorkspaceName(workspace);

            IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspace;
            // The Load methods search and append to the collections taken from db here. After the
            // loop, the missing-item checks compare these same collections with the names read in
            // this pass.
            var annoReps = db.Annotations;
            var tables = db.Tables;
            var relationClasses = db.Relationships;
            var annoClasses = db.Annotations;
            var fds = db.FeatureDatasets;
            var domains = db.Domains;

            // Collects the upper-cased unqualified names of every annotation class seen in this
            // pass, top-level or inside a feature dataset. On a non-base read it is compared with
            // annoReps to flag annotation classes that were not found.
            var annoDatasets = new List<string>();
            //Get DataElements
            logger.AddDebug("Getting all dataset names");
            // Only top-level names are listed here. Classes inside a feature dataset are reached
            // later through that dataset's Subsets.
            IEnumDatasetName ds = workspace.get_DatasetNames(esriDatasetType.esriDTAny);
            logger.AddDebug("Calculating size of load");
            // This count only sets the progress bar maximum. It comes from an items-table query,
            // or from enumerating dataset names if the query fails.
            int count = GetDSCount(workspace, logger, schemaOwner);
            IDatasetName currentDataSet = null;
            // The enumerator is reset so that Next starts from the first name before the loop.
            ds.Reset();
            var readObjects = new List<string>();

            //Process datasets with edit sessions
            List<string> tableReadNames = new List<string>();
            // Upper-cased names of the tables and relationship classes loaded in this pass. Except
            // compares them with the rep lists to find what was not seen on a non-base read.
            List<string> relReadNames = new List<string>();
            // cnt++ is post-increment, so the first item reports 0. After three items the last
            // value sent to the logger is 2.
            logger.SetMaximum(count);
            logger.AddDebug("Reading datasets");
            try
            {
                // Counts progress only for datasets that opened and were handed to a Load method.
                // Skipped, filtered or unopenable datasets do not advance the bar.
                int cnt = 0;
                while ((currentDataSet = ds.Next()) != null)
                {
                    string unqualifiedName;
                    logger.AddDebug("Reading " + currentDataSet.Name);
                    string dsOwner;
                    try
                    {
                        // The name is parsed into owner and bare name through the workspace's SQL
                        // syntax. A name that cannot be parsed is skipped silently, with nothing
                        // logged and no progress counted.
                        unqualifiedName = UnqualifyName(workspace, currentDataSet, out dsOwner);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }

                    // Skips names already recorded as attachment tables or orphan junction
                    // classes. Those lists grow as parent classes and feature datasets are loaded,
                    // so a dataset listed before its parent is not skipped here. The RemoveAll
                    // after the loop drops such attachment tables instead.
                    if (!ContinueWithDataset(workspace, currentDataSet, db))
                        continue;
                    // Owner filter: a dataset with a non-empty owner other than schemaOwner
                    // (compared case-insensitively) is left out entirely. It is neither loaded nor
                    // counted.
                    if (!string.IsNullOrEmpty(dsOwner) && dsOwner.ToUpper() != schemaOwner.ToUpper())
                        continue;

                    // Only three kinds of names are handled: relationship classes, tables and
                    // feature datasets. Any other dataset name falls through without being read or
                    // counted.
                    if (currentDataSet is IRelationshipClassName)
                    {
                        // On an open failure GetDataset returns null and puts the exception
                        // message in relError. The error is logged and the loop carries on with
                        // the next name.
                        var relClass = GetDataset<IRelationshipClass>(((IName)currentDataSet), out string relError);
                        if (relClass == null)
                        {
                            logger.AddError(string.Format(Properties.Resources.ERR_REL_CANNOTOPEN, currentDataSet.Name, relError));
                        }
                        else
                        {
                            // Standalone relationship classes get an empty feature dataset name.
                            // LoadRelationshipClass returns null for attachment relationships, so
                            // those are neither recorded in relReadNames nor read for ArcFM
                            // properties.
                            RelationshipClassRep relRep = LoadRelationshipClass(ref relationClasses, baseRead, relClass, "");
                            if (relRep != null)
                                relReadNames.Add(relRep.Name.ToUpper());
                            if (readArcFMProperties && relRep != null)
                            {
                                logger.AddDebug("Reading ArcFM Properties for: " + relRep.Name);
                                ReadArcFMProperties(db, relClass, baseRead, relRep);
                                logger.AddDebug("Finished Reading ArcFM Properties");
                            }
                            // This increment sits inside the else branch, so a relationship class
                            // that failed to open does not advance progress.
                            logger.SetValue(cnt++);
                        }
                    } //Is relationship class
                    else if (currentDataSet is ITableName)
                    {
                        logger.AddDebug("Loading Table");
                        // The dataset is opened as IDataset and then cast with as. A table that
                        // opens but is not an IObjectClass also ends up null and is reported
                        // through the same error message with an empty reason.
                        var tableClass = GetDataset<IDataset>(((IName)currentDataSet), out string tableError) as IObjectClass;
                        if (tableClass == null)
                        {
                            logger.AddError(string.Format(Properties.Resources.ERR_TABLE_CANNOTOPEN, currentDataSet.Name, tableError));
                        }
                        else if (tableClass.Extension is IAnnotationClassExtension)
                        {
                            // Annotation classes are told apart by their class extension, not by
                            // dataset type. They go to the annotation list rather than to tables.
                            logger.AddDebug("Loading Annotation Properties");
                            AnnoRep annoRep = LoadAnnoFeatureClass(db, logger, ref annoReps, baseRead, tableClass, "");
                            // The name is recorded without checking annoRep. LoadAnnoFeatureClass
                            // throws rather than returning null on failure, and the exception ends
                            // the whole read.
                            annoDatasets.Add(unqualifiedName.ToUpper());
                            if (readArcFMProperties && annoRep != null)
                            {
                                logger.AddDebug("Reading ArcFM Properties for: " + annoRep.Name);
                                ReadArcFMProperties(db, tableClass, baseRead, annoRep);
                                logger.AddDebug("Reading ArcFM Model Names for: " + annoRep.Name);
                                ReadModelNames(db, tableClass, baseRead, annoRep);
                                logger.AddDebug("Finished ArcFM Model Names");
                            }
                            logger.SetValue(cnt++);
                        }
                        else
                        {
                            logger.AddDebug("Loading Table Properties");
                            // LoadObjectClass logs its own errors and returns null on failure. The
                            // name is then not added to tableReadNames, so on a non-base read a
                            // table already in the list that failed to load is flagged as missing.
                            TableRep tableRep = LoadObjectClass(db, logger, ref tables, baseRead, tableClass, "");
                            if (tableRep != null)
                                tableReadNames.Add(tableRep.Name.ToUpper());
                            if (readArcFMProperties && tableRep != null)
                            {
                                logger.AddDebug("Reading ArcFM Properties for: " + tableRep.Name);
                                // ReadArcFMProperties looks up the subtype and field-subtype
                                // entries that LoadObjectClass just created. It must therefore run
                                // after the load, and ReadModelNames follows it.
                                ReadArcFMProperties(db, tableClass, baseRead, tableRep);
                                logger.AddDebug("Reading ArcFM Model Names for: " + tableRep.Name);
                                ReadModelNames(db, tableClass, baseRead, tableRep);
                                logger.AddDebug("Finished ArcFM Model Names");
                            }
                            logger.SetValue(cnt++);
                        }
                    } //Is table
                    else if (currentDataSet is IFeatureDatasetName)
                    {
                        // Feature datasets are opened as IFeatureDataset. Their contents are read
                        // here rather than being listed among the top-level names.
                        var feature = GetDataset<IFeatureDataset>((IName)currentDataSet, out string fdsError);
                        if (feature == null)
                        {
                            logger.AddError(string.Format(Properties.Resources.ERR_FDS_CANNOTOPEN, currentDataSet.Name, fdsError));
                        }
                        else
                        {
                            logger.AddDebug("Reading Feature Dataset: " + currentDataSet.Name);
                            // Orphan junction class names are gathered before the subsets are
                            // walked, so the ContinueWithDataset checks below already skip those
                            // classes.
                            var orphanedDatasets = GetOrphanedJunctionDatasets(feature);
                            logger.AddDebug("Found " + orphanedDatasets.Count().ToString() + " Orphaned Junction Datasets");
                            // Union drops exact duplicates, so reading the same dataset again does
                            // not grow the list. Names differing only in case are both kept.
                            db.GNJunctionDatasets = db.GNJunctionDatasets.Union(orphanedDatasets).ToList();

                            // Find-or-create by case-insensitive name, so a dataset already
                            // present from the base read is reused rather than duplicated.
                            FeatureDatasetRep fdsRep = fds.FirstOrDefault(w => w.Name.ToUpper() == unqualifiedName.ToUpper());
                            if (fdsRep == null)
                            {
                                // The rep lifecycle used throughout: a base read marks new reps as
                                // existing in the source, while a non-base read marks reps not
                                // found from the base read as new. The owner is set only when the
                                // rep is created.
                                fdsRep = new FeatureDatasetRep(unqualifiedName) { IsNew = !baseRead, ExistsInSource = baseRead };
                                fdsRep.Owner = dsOwner;
                                fds.Add(fdsRep);
                            }

                            // Change detection is requested only on a non-base read of a dataset
                            // that already existed from the base read. A fresh rep has no earlier
                            // value to compare.
                            var detectPropChanges = (!baseRead && !fdsRep.IsNew);

                            logger.AddDebug("Reading connectivity");
                            // Edge and junction rules of every geometric network in this dataset
                            // are read into db, keyed by network name.
                            ReadConnectivity(db, logger, feature, baseRead);
                            // ReadSpatialReference registers the dataset's spatial reference in
                            // db.SpatialReferences and returns its name, and that name is what the
                            // dataset rep stores.
                            fdsRep.SpatialReference.UpdateValue(detectPropChanges, ReadSpatialReference(ref db, ((IGeoDataset)feature).SpatialReference, baseRead));
                            IFeatureClassContainer fcContainer = (IFeatureClassContainer)feature;
                            // Subsets yields feature classes and relationship classes together.
                            // The first walk takes only IFeatureClass items and skips everything
                            // else.
                            var fdsDatasets = feature.Subsets;
                            fdsDatasets.Reset();
                            IDataset nextDataSet = null;
                            while ((nextDataSet = fdsDatasets.Next()) != null)
                            {
                                if (!(nextDataSet is IFeatureClass)) continue;

                                IFeatureClass c = (IFeatureClass)nextDataSet;

                                // Members of a feature dataset are not owner-checked one by one.
                                // They pass or fail with the owner filter already applied to their
                                // container.
                                logger.AddDebug("Reading " + ((IDataset)c).Name);

                                // FullName is cast with as to IDatasetName so attachment tables
                                // and orphan junction classes inside the dataset can be skipped by
                                // name.
                                if (!ContinueWithDataset(workspace, ((IDataset)c).FullName as IDatasetName, db))
                                    continue;

                                if (c.Extension is IAnnotationClassExtension)
                                {
                                    // The feature dataset's unqualified name is passed as fds, so
                                    // the rep records which dataset contains it.
                                    AnnoRep annoRep = LoadAnnoFeatureClass(db, logger, ref annoClasses, baseRead, c, unqualifiedName);
                                    // The single-argument UnqualifyName drops the owner. Only the
                                    // bare, upper-cased name joins the list used for
                                    // missing-annotation checks.
                                    annoDatasets.Add(UnqualifyName(((IDataset)c)).ToUpper());
                                    if (readArcFMProperties && annoRep != null)
                                    {
                                        logger.AddDebug("Reading ArcFM Properties for: " + annoRep.Name);
                                        ReadArcFMProperties(db, c, baseRead, annoRep);
                                        logger.AddDebug("Reading ArcFM Model Names for: " + annoRep.Name);
                                        ReadModelNames(db, c, baseRead, annoRep);
                                        logger.AddDebug("Finished ArcFM Model Names");
                                    }
                                    logger.SetValue(cnt++);
                                }
                                else
                                {
                                    // Non-annotation feature classes are stored with tables.
                                    // LoadObjectClass tells feature, dimension and plain object
                                    // classes apart through its Type value.
                                    TableRep tableRep = LoadObjectClass(db, logger, ref tables, baseRead, c, unqualifiedName);
                                    if (tableRep != null)
                                        tableReadNames.Add(tableRep.Name.ToUpper());
                                    if (readArcFMProperties && tableRep != null)
                                    {
                                        logger.AddDebug("Reading ArcFM Properties for: " + tableRep.Name);
                                        ReadArcFMProperties(db, c, baseRead, tableRep);
                                        logger.AddDebug("Reading ArcFM Model Names for: " + tableRep.Name);
                                        ReadModelNames(db, c, baseRead, tableRep);
                                        logger.AddDebug("Finished ArcFM Model Names");
                                    }
                                    logger.SetValue(cnt++);
                                }
                            }

                            //Read relationship classes after the feature classes
                            fdsDatasets.Reset();
                            // The same enumerator is walked again after Reset. This time only
                            // relationship classes are taken, so their origin and destination
                            // classes have already been loaded.
                            while ((nextDataSet = fdsDatasets.Next()) != null)
                            {
                                if (!(nextDataSet is IRelationshipClass)) continue;

                                var c = (IRelationshipClass)nextDataSet;

                                logger.AddDebug("Reading " + ((IDataset)c).Name);

                                if (!ContinueWithDataset(workspace, ((IDataset)c).FullName as IDatasetName, db))
                                    continue;

                                // The relationship is tagged with the containing dataset's name,
                                // unlike the top-level relationship path, which passes an empty
                                // string.
                                RelationshipClassRep relRep = LoadRelationshipClass(ref relationClasses, baseRead, c, unqualifiedName);
                                if (relRep != null)
                                    relReadNames.Add(relRep.Name.ToUpper());
                                if (readArcFMProperties && relRep != null)
                                {
                                    logger.AddDebug("Reading ArcFM Properties for: " + relRep.Name);
                                    ReadArcFMProperties(db, c, baseRead, relRep);
                                    logger.AddDebug("Finished Reading ArcFM Properties");
                                }
                                logger.SetValue(cnt++);
                            }
                        } //ISNull feature class
                    } //IS feature dataset
                } //While datasets

                //Remove attachment tables
                db.Tables.RemoveAll(w => db.AttachmentDatasets.Contains(w.Name));

                //Mark items missing from target for delete
                if (!baseRead)
                {
                    // Except gives the distinct rep names not seen in this pass. With reps A and B
                    // and only A read, B is flagged. This only runs on a non-base read.
                    var deletedAnno = annoReps.Select(w => w.Name.ToUpper()).Except(annoDatasets);
                    foreach (var deletedClass in deletedAnno)
                        annoReps.First(w => w.Name.ToUpper() == deletedClass).IsMissingFromTarget = true;

                    // Reps in tables not matched by any loaded name are flagged. This includes
                    // reps left in the list when a table failed to load.
                    var deletedTables = tables.Select(w => w.Name.ToUpper())
                                                .Except(tableReadNames);
                    foreach (var deletedTableName in deletedTables)
                        tables.First(w => w.Name.ToUpper() == deletedTableName).IsMissingFromTarget = true;

                    // Find returns the first rep with that upper-cased name. If two reps differ
                    // only in case, only the first is flagged.
                    var deletedRels = relationClasses.Select(w => w.Name.ToUpper())
                                                     .Except(relReadNames);
                    foreach (var deletedRel in deletedRels)
                        relationClasses.Find(w => w.Name.ToUpper() == deletedRel).IsMissingFromTarget = true;
                }

                //Load domains
                IWorkspaceDomains workspaceDomains = (IWorkspaceDomains)workspace;
                // Domains may come back null, in which case domain reading and the missing-domain
                // check are both skipped.
                var wsDomains = workspaceDomains.Domains;
                if (wsDomains != null)
                {
                    wsDomains.Reset();
                    IDomain domain = null;
                    List<string> readDomains = new List<string>();

                    while ((domain = wsDomains.Next()) != null)
                    {
                        // The same owner rule as for datasets applies: a domain with an empty
                        // owner is always read.
                        if (!string.IsNullOrEmpty(domain.Owner) && domain.Owner.ToUpper() != schemaOwner.ToUpper())
                            continue;
                        // LoadDomain throws for domain types other than coded value or range. The
                        // throw leaves this try block and aborts the whole read.
                        string domainName = LoadDomain(ref domains, baseRead, domain);
                        readDomains.Add(domainName.ToUpper());
                    }

                    if (!baseRead)
                    {
                        // Only domains not read in this pass are flagged, and only on a non-base
                        // read. The base read never marks anything missing.
                        var deleted = domains.Select(w => w.Name.ToUpper())
                                                        .Except(readDomains);
                        foreach (var delDomain in deleted)
                            domains.First(w => w.Name.ToUpper() == delDomain.ToUpper()).IsMissingFromTarget = true;
                    }
                }
            }
            catch (COMException ex)
            {
                // One specific COM error code is turned into a plain exception whose message asks
                // for the object reader to be installed. Any other COM error is rethrown.
                if (ex.ErrorCode == -2147216558)
                {
                    throw new Exception("Unable to read object class in database. If the data is ArcFM enabled, please install the object reader.");
                }
                else
                    throw ex;
            }
            catch (Exception ex)
            {
                // Exceptions other than COM errors propagate unchanged to the caller.
                throw;
            }

        }
        /// <summary>
        /// The ArcFM class extension ids; upper-case, as the lookup upper-cases the id it compares.
        /// </summary>
        private static string[] ArcFMClassIDs = new string[] { ARCFM_EXTCLSID_SIMPLEJUNCTION, ARCFM_EXTCLSID_EXT, ARCFM_EXTCLSID_COMPLEXEDGE, ARCFM_EXTCLSID_INSETS };

        /// <summary>
        /// The strings are compared exactly. ARCFM_CLSID_ANNO is matched against an annotation
        /// class's CLSID, and the other four are matched through ArcFMClassIDs against the
        /// upper-cased extension CLSID. Being const, they are usable in the array initializer above
        /// although declared after it.
        /// </summary>
        private const string ARCFM_EXTCLSID_SIMPLEJUNCTION = "{91BC9A23-B210-4EE5-B524-93BCD640E58D}",
                                ARCFM_EXTCLSID_EXT = "{BF77404C-E8B3-4EE8-9456-BCA121416675}",
                                ARCFM_EXTCLSID_COMPLEXEDGE = "{27E88E1C-9598-49C3-9B48-08FB5F5836B2}",
                                ARCFM_EXTCLSID_INSETS = "{5A8B04E3-05FB-422F-9628-5230C819D3C8}",
                                ARCFM_CLSID_ANNO = "{1CBACE68-7E30-46EF-89F6-486082380E16}";


        static Dictionary<string, string> _autoValueNames = new Dictionary<string, string>();
        /// <summary>
        /// Opens a dataset from its name object and casts it to T. Any failure, an open error or a
        /// failed cast, returns default(T) (null for interface types) and puts the exception
        /// message in error.
        /// </summary>
        private static T GetDataset<T>(IName objectName, out string error)
        {
            error = "";
            try
            {
                return (T)objectName.Open();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return default(T);
            }
        }

        /// <summary>
        /// Returns false when the dataset's unqualified name, upper-cased, matches any entry in the
        /// orphan junction or attachment lists. For example, "poles__attach" is skipped if
        /// "POLES__ATTACH" was recorded. The dataset's owner is ignored here.
        /// </summary>
        private static bool ContinueWithDataset(IWorkspace ws, IDatasetName dsName, DBRep db)
        {
            var unqualName = UnqualifyName(ws, dsName, out string dsOwner);
            var attachmentPairs = db.GNJunctionDatasets.Union(db.AttachmentDatasets);
            if (attachmentPairs.Select(w => w.ToUpper()).Contains(unqualName.ToUpper()))
                return false;

            return true;
        }

        /// <summary>
        /// Finds or creates the spatial reference rep by name, records its definition string, and
        /// returns the name for the caller to store as a reference. One rep is therefore shared by
        /// every class using the same spatial reference name.
        /// </summary>
        public static string ReadSpatialReference(ref DBRep db, ISpatialReference sr, bool baseRead)
        {
            ISpatialReferenceInfo srInfo = sr;
            // The name is matched case-sensitively here, unlike most other reps in this reader.
            SpatialReferenceRep srRep = db.SpatialReferences.FirstOrDefault(w => w.Name == srInfo.Name);
            if (srRep == null)
            {
                srRep = new SpatialReferenceRep(srInfo.Name) { IsNew = !baseRead, ExistsInSource = baseRead };
                db.SpatialReferences.Add(srRep);
            }

            // Change detection is requested only on a non-base read of a spatial reference that
            // already existed.
            bool detectPropChanges = (!baseRead && !srRep.IsNew);

            IESRISpatialReferenceGEN sr2 = (IESRISpatialReferenceGEN)sr;
            string wkt2;
            int Wkid2;
            // The export produces the spatial reference definition string in wkt2. The integer
            // output is not used further.
            sr2.ExportToESRISpatialReference(out wkt2, out Wkid2);

            // For a reference named "Unknown" (any case, surrounding spaces trimmed) the
            // definition string is not stored, and only the name is kept.
            if (srRep.Name.ToUpper().Trim() != "UNKNOWN")
                srRep.SRInfo.UpdateValue(detectPropChanges, wkt2);
            return srInfo.Name;
        }

        /// <summary>
        /// Second pass that adds ArcFM properties and model names to table reps already in the
        /// DBRep. It opens datasets directly, applies no owner filter, and creates feature dataset
        /// reps but never table reps.
        /// </summary>
        public static void ReadGDBArcFM(ref DBRep db, IWorkspace ws, bool baseRead, out IWorkspace workspace)
        {
            workspace = ws;

            //Set DB Props
            if (baseRead)
                db.ConnectionName = Utils.GetWorkspaceName(workspace);

            IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspace;
            var annoReps = db.Annotations;
            var tables = db.Tables;
            var relationClasses = db.Relationships;
            var annoClasses = db.Annotations;
            var fds = db.FeatureDatasets;

            var domains = db.Domains;


            var annoDatasets = new List<string>();
            //Get DataElements
            IEnumDataset ds = workspace.get_Datasets(esriDatasetType.esriDTAny);
            IDataset currentDataSet = null;
            ds.Reset();
            while ((currentDataSet = ds.Next()) != null)
            {
                if (currentDataSet is IObjectClass)
                {
                    // Only the unqualified name is kept. The owner output is discarded.
                    var codetails = new
                    {
                        dsName = UnqualifyName(currentDataSet, out string dsOwner)
                    };
                    IObjectClass oc = (IObjectClass)currentDataSet;
                    // An object class qualifies if it implements IVersionedObject; its
                    // registration state is not consulted. Feature classes inside feature datasets
                    // below are not put through this check.
                    if (!(oc is IVersionedObject)) continue;

                    if (!(oc.Extension is IAnnotationClassExtension))
                    {
                        // Only classes that already have a rep get ArcFM data. A class that is
                        // missing from tables is skipped silently, so ReadGDB must have populated
                        // the DBRep first.
                        TableRep table = tables.FirstOrDefault(w => w.Name.ToUpper() == codetails.dsName.ToUpper());
                        if (table != null)
                        {
                            ReadArcFMProperties(db, oc, baseRead, table);
                            ReadModelNames(db, oc, baseRead, table);
                        }
                    }
                }
                else if (currentDataSet is IFeatureDataset)
                {

                    // The rep is matched and created by unqualified name. A rep created here
                    // carries no owner, unlike the one created in ReadGDB.
                    FeatureDatasetRep fdsRep = fds.FirstOrDefault(w => w.Name.ToUpper() == UnqualifyName(currentDataSet).ToUpper());
                    if (fdsRep == null)
                    {
                        fdsRep = new FeatureDatasetRep(UnqualifyName(currentDataSet)) { IsNew = !baseRead, ExistsInSource = baseRead };
                        fds.Add(fdsRep);
                    }

                    IFeatureDataset feature = (IFeatureDataset)currentDataSet;
                    IFeatureClassContainer fcContainer = (IFeatureClassContainer)feature;
                    // The container's Classes enumeration yields feature classes only.
                    // Relationship classes in the dataset receive no ArcFM pass here.
                    IEnumFeatureClass fcs = fcContainer.Classes;
                    fcs.Reset();
                    IFeatureClass c = null;
                    while ((c = fcs.Next()) != null)
                    {
                        var codetails = new
                        {
                            dsName = UnqualifyName(c, out string dsOwner)
                        };
                        if (!(c.Extension is IAnnotationClassExtension))
                        {
                            TableRep table = tables.FirstOrDefault(w => w.Name.ToUpper() == codetails.dsName.ToUpper());
                            if (table != null)
                            {
                                ReadArcFMProperties(db, c, baseRead, table);
                                ReadModelNames(db, c, baseRead, table);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates the domain rep by case-insensitive name, updates its type and
        /// description, then reads either its coded values or its range limits. It returns the
        /// domain name so the caller can build its list of names read.
        /// </summary>
        private static string LoadDomain(ref List<DomainRep> domains, bool baseRead, IDomain domain)
        {
            DomainRep domainRep = domains.FirstOrDefault(w => w.Name.ToUpper() == domain.Name.ToUpper());
            if (domainRep == null)
            {
                domainRep = new DomainRep(domain.Name) { IsNew = !baseRead, ExistsInSource = baseRead };
                domains.Add(domainRep);
            }

            // Change detection is requested only on a non-base read of a domain that already
            // existed. Each coded value below recomputes the flag for its own rep.
            bool detectChanges = !baseRead && !domainRep.IsNew;
            domainRep.Type.UpdateValue(detectChanges, GetFieldType(domain.FieldType));
            domainRep.Description.UpdateValue(detectChanges, domain.Description);

            if (domain is ICodedValueDomain)
            {
                domainRep.IsCodedValue.UpdateValue(detectChanges, true);
                ICodedValueDomain cvd = (ICodedValueDomain)domain;
                var valueCodes = new List<string>();
                // Codes are matched and stored by their ToString form, so an integer code 3
                // becomes "3". Two codes with the same text map to one value rep.
                for (int j = 0; j < cvd.CodeCount; j++)
                {
                    DomainValueRep valueRep = domainRep.Values.FirstOrDefault(w => w.Value == cvd.get_Value(j).ToString());
                    valueCodes.Add(cvd.get_Value(j).ToString());
                    if (valueRep == null)
                    {
                        valueRep = new DomainValueRep(cvd.get_Value(j).ToString()) { IsNew = !baseRead, ExistsInSource = baseRead };
                        domainRep.Values.Add(valueRep);
                    }
                    detectChanges = !baseRead && !valueRep.IsNew;
                    valueRep.Description.UpdateValue(detectChanges, cvd.get_Name(j));
                }

                if (!baseRead)
                {
                    // Value reps whose codes no longer appear in the domain are flagged, but only
                    // on a non-base read.
                    var delValues = domainRep.Values.Select(w => w.Value).Except(valueCodes);
                    foreach (var delValue in delValues)
                        domainRep.Values.First(w => w.Value == delValue).IsMissingFromTarget = true;
                }
            }
            else if (domain is IRangeDomain)
            {
                IRangeDomain rangeDomain = (IRangeDomain)domain;
                domainRep.IsCodedValue.UpdateValue(detectChanges, false);
                // ConvertToDouble yields null for bounds that cannot be converted. A date range,
                // for example, stores null min and max values.
                domainRep.MinValue.UpdateValue(detectChanges, ConvertToDouble(rangeDomain.MinValue));
                domainRep.MaxValue.UpdateValue(detectChanges, ConvertToDouble(rangeDomain.MaxValue));
            }
            else
            {
                // Any other domain type stops the read: the exception escapes LoadDomain and
                // ReadGDB.
                throw new Exception("Unsupported domain type");
            }

            return domain.Name;
        }

        private static double? ConvertToDouble(Object value)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads one relationship class into its rep, with name and owner parsed before the try so
        /// the error message can name the class. Attachment relationships return null before any
        /// rep is created. Every other failure is rethrown with the class name added.
        /// </summary>
        private static RelationshipClassRep LoadRelationshipClass(ref List<RelationshipClassRep> relClasses, bool baseRead, IRelationshipClass rc, string fds)
        {
            string owner;
            var relName = UnqualifyName((IDataset)rc, out owner);

            try
            {
                //Check if attachment
                if (rc is IRelationshipClass3 && ((IRelationshipClass3)rc).IsAttachmentRelationship)
                    return null;

                RelationshipClassRep relRep = relClasses.FirstOrDefault(w => w.Name.ToUpper() == relName.ToUpper());
                if (relRep == null)
                {
                    relRep = new RelationshipClassRep(relName) { IsNew = !baseRead, ExistsInSource = baseRead };
                    relClasses.Add(relRep);
                }
                // Change detection is requested only for a rep that already existed when reading
                // the target.
                bool detectPropChanges = (!relRep.IsNew && !baseRead);
                // Owner is assigned directly rather than through UpdateValue, so the last read
                // sets it.
                relRep.Owner = owner;
                relRep.FeatureDataset.UpdateValue(detectPropChanges, fds);
                // Origin and destination are stored as bare class names with their owners
                // discarded.
                var originTable = UnqualifyName((IDataset)rc.OriginClass);
                relRep.OriginTable.UpdateValue(detectPropChanges, originTable);
                var destinationTable = UnqualifyName((IDataset)rc.DestinationClass);
                relRep.DestinationTable.UpdateValue(detectPropChanges, destinationTable);
                // Any composite relationship is "COMPOSITE"; everything else is "SIMPLE".
                var relType = (((rc.IsComposite) ? "COMPOSITE" : "SIMPLE"));
                relRep.RelationshipType.UpdateValue(detectPropChanges, relType);
                // Path labels and key field names are trimmed before storing, so surrounding
                // spaces do not count as a value difference.
                string fwdPath = rc.ForwardPathLabel.Trim();
                relRep.ForwardPathLabel.UpdateValue(detectPropChanges, fwdPath);
                var bwdPath = rc.BackwardPathLabel.Trim();
                relRep.BackwardPathLabel.UpdateValue(detectPropChanges, bwdPath);
                var msgDir = GetNotificationString(rc.Notification);
                relRep.MessageDirection.UpdateValue(detectPropChanges, msgDir);
                // Cardinality and notification are turned into short strings by the switch helpers
                // below.
                var card = GetCardinalityString(rc.Cardinality);
                relRep.Cardinality.UpdateValue(detectPropChanges, card);
                relRep.Attributed.UpdateValue(detectPropChanges, rc.IsAttributed);
                var originPK = rc.OriginPrimaryKey.Trim();
                relRep.OriginPrimaryKey.UpdateValue(detectPropChanges, originPK);
                var originFK = rc.OriginForeignKey.Trim();
                relRep.OriginForeignKey.UpdateValue(detectPropChanges, originFK);
                var destPK = rc.DestinationPrimaryKey.Trim();
                relRep.DestinationPrimaryKey.UpdateValue(detectPropChanges, destPK);
                var destFK = rc.DestinationForeignKey.Trim();
                relRep.DestinationForeignKey.UpdateValue(detectPropChanges, destFK);

                if (rc.IsAttributed && rc is ITable)
                {
                    ITable attTable = (ITable)rc;
                    for (int f = 0; f < attTable.Fields.FieldCount; f++)
                    {
                        var field = attTable.Fields.get_Field(f);
                        if (field.Required) continue;
                        if (field.Name.ToUpper() == rc.OriginForeignKey.ToUpper()) continue;
                        if (field.Name.ToUpper() == rc.DestinationForeignKey.ToUpper()) continue;
                    }
                }
                return relRep;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to read relationship class " + relName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Maps cardinality to "1-1", "1-M" or "M-M". Any value not listed also yields "1-1".
        /// </summary>
        private static string GetCardinalityString(esriRelCardinality relCard)
        {
            switch (relCard)
            {
                case esriRelCardinality.esriRelCardinalityOneToOne: return "1-1";
                case esriRelCardinality.esriRelCardinalityOneToMany: return "1-M";
                case esriRelCardinality.esriRelCardinalityManyToMany: return "M-M";
                default: return "1-1";
            }
        }

        /// <summary>
        /// Maps message notification to "None", "Forward", "Both" or "Backward". Any value not
        /// listed yields "None".
        /// </summary>
        private static string GetNotificationString(esriRelNotification relNotif)
        {
            switch (relNotif)
            {
                case esriRelNotification.esriRelNotificationNone: return "None";
                case esriRelNotification.esriRelNotificationForward: return "Forward";
                case esriRelNotification.esriRelNotificationBoth: return "Both";
                case esriRelNotification.esriRelNotificationBackward: return "Backward";
                default: return "None";
            }
        }

        /// <summary>
        /// Reads every index of a class into indexColl. Each index is keyed by its comma-joined
        /// field list in index order: an index on A then B is "A,B". Two indexes over the same
        /// field list (ignoring case) therefore share one rep, and the later index's properties and
        /// name are applied last.
        /// </summary>
        private static void LoadIndexes(IObjectClass oc, bool baseRead, List<IndexRep> indexColl)
        {
            IIndexes indexes = oc.Indexes;
            List<string> indexCodes = new List<string>();
            for (int j = 0; j < indexes.IndexCount; j++)
            {
                IIndex ndx = indexes.get_Index(j);
                string fields = "";
                for (int f = 0; f < ndx.Fields.FieldCount; f++)
                {
                    // A comma goes before every field except the first, so a single-field index
                    // key has no separator.
                    if (f > 0) fields += ",";
                    fields += ndx.Fields.get_Field(f).Name;
                }

                IndexRep indexRep = indexColl.FirstOrDefault(w => w.Fields.ToUpper() == fields.ToUpper());
                // Keys are upper-cased so the missing-index check below matches reps
                // case-insensitively.
                indexCodes.Add(fields.ToUpper());
                if (indexRep == null)
                {
                    indexRep = new IndexRep(fields) { IsNew = !baseRead, ExistsInSource = baseRead };
                    indexColl.Add(indexRep);
                }
                // Change detection is requested only on a non-base read for an index key that
                // already existed.
                bool detectPropChanges = (!baseRead && !indexRep.IsNew);
                indexRep.IsUnique.UpdateValue(detectPropChanges, ndx.IsUnique);
                indexRep.IsAscending.UpdateValue(detectPropChanges, ndx.IsAscending);
                indexRep.Name = ndx.Name;
            }

            if (!baseRead)
            {
                // On a non-base read, index reps whose field-list key was not seen are flagged as
                // missing.
                var deleted = indexColl.Select(w => w.Fields.ToUpper()).Except(indexCodes);
                foreach (var deletedIndex in deleted)
                    indexColl.First(w => w.Fields.ToUpper() == deletedIndex).IsMissingFromTarget = true;
            }
        }

        /// <summary>
        /// Reads an annotation class into its rep. This includes indexes, versioning, attachments,
        /// archiving, extension settings, fields, symbol IDs and per-class label properties. Unlike
        /// LoadObjectClass, any failure outside the per-field loop is rethrown with the class name.
        /// </summary>
        private static AnnoRep LoadAnnoFeatureClass(DBRep db, ILogger logger, ref List<AnnoRep> annoReps, bool baseRead, IObjectClass oc,
                                                    string fds)
        {
            string objectOwner;
            var name = UnqualifyName((IDataset)oc, out objectOwner);

            // The required fields of a standard annotation class description are collected as
            // upper-cased names. Such fields go into RequiredFields even when the field itself is
            // not flagged Required.
            IObjectClassDescription desc = new AnnotationFeatureClassDescriptionClass();
            var reqFieldNames = new List<string>();
            for (int rf = 0; rf < desc.RequiredFields.FieldCount; rf++)
            {
                reqFieldNames.Add(desc.RequiredFields.get_Field(rf).Name.ToUpper());
            }

            try
            {
                IAnnotationClassExtension annoExt = (IAnnotationClassExtension)oc.Extension;
                // Without a linked feature class the rep stores an empty string. Otherwise it
                // stores the linked class's bare name.
                string linkedFC = (annoExt.LinkedFeatureClass != null) ? UnqualifyName((IDataset)annoExt.LinkedFeatureClass) : "";

                AnnoRep annoRep = annoReps.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());

                //Token globalID field for ArcFM discrimination
                string globalIDField = "";
                // If more than one GlobalID field exists, the last one found is kept.
                for (int f = 0; f < oc.Fields.FieldCount; f++)
                {
                    if (oc.Fields.get_Field(f).Type == esriFieldType.esriFieldTypeGlobalID)
                    {
                        globalIDField = oc.Fields.get_Field(f).Name;
                    }
                }

                // The class CLSID is compared exactly with ARCFM_CLSID_ANNO. No upper-casing is
                // done here, unlike the extension check in LoadObjectClass.
                string classID = ((IUID)oc.CLSID).Value.ToString();
                bool isArcFM = false;
                if (classID == ARCFM_CLSID_ANNO)
                {
                    isArcFM = true;
                }

                bool editorTracking = false;
                // The editor-tracking read is attempted only when the class implements
                // IClassSchemaEdit4. The value comes from a data element built by GPUtilities. Any
                // failure, including the IDETable cast, leaves editorTracking false.
                if (oc is IClassSchemaEdit4)
                {
                    try
                    {
                        IClassSchemaEdit4 edit = (IClassSchemaEdit4)oc;
                        GPUtilitiesClass tools = new GPUtilitiesClass();
                        var elem = tools.MakeDataElementFromNameObject(((IDataset)oc).FullName);
                        var ts = (IDETable)elem;

                        if (ts is IDEEditorTracking)
                        {
                            IDEEditorTracking ed = (IDEEditorTracking)elem;
                            editorTracking = ed.EditorTrackingEnabled;
                        }
                    }
                    catch (Exception et)
                    {

                    }
                }


                // The rep is created only after the extension and CLSID reads above have
                // succeeded, so a failure there adds no rep.
                if (annoRep == null)
                {
                    annoRep = new AnnoRep(name) { Owner = objectOwner, IsNew = !baseRead, ExistsInSource = baseRead };
                    annoReps.Add(annoRep);
                }

                bool detectPropChanges = (!baseRead && !annoRep.IsNew);
                //Indexes
                LoadIndexes(oc, baseRead, annoRep.Indexes);
                // detectPropChanges is computed once for the class properties. The field and
                // annotation-class loops below overwrite it with per-item values.
                annoRep.Alias.UpdateValue(detectPropChanges, oc.AliasName);

                // Null means the class does not support versioning at all, which is kept apart
                // from an unregistered false.
                bool? isVersioned = (oc is IVersionedObject) ? ((IVersionedObject)oc).IsRegisteredAsVersioned : (bool?)null;
                string viewName = null;
                if (isVersioned == true)
                {
                    // The versioned view name is read only for registered classes and stored
                    // unqualified. It stays null otherwise or when the view name is empty.
                    string versionedViewName = ((IVersionedView)oc).VersionedViewName;
                    if (!string.IsNullOrEmpty(versionedViewName))
                    {
                        string owner;
                        viewName = UnqualifyName(((IDataset)oc).Workspace, versionedViewName, out owner);
                    }
                }


                //Has attachments
                bool hasAttachments = false;
                string attName = "", attachTable = "";
                // Attachment failures are swallowed and leave hasAttachments false. When
                // attachments exist, their table name goes into db.AttachmentDatasets so later
                // dataset checks skip that table.
                try
                {
                    hasAttachments = (oc is ITableAttachments) ? ((ITableAttachments)oc).HasAttachments : false;
                    if (hasAttachments)
                    {
                        GetAttachmentInfo(oc, out attName, out attachTable);
                        // If no attachment relationship is found, GetAttachmentInfo returns empty
                        // strings and an empty name is added.
                        db.AttachmentDatasets.Add(attachTable);
                    }
                }
                catch (Exception attEx)
                {
                }

                //Archiving
                bool isArchived = false;
                // Archiving errors leave the value false here. LoadObjectClass uses null for the
                // same case.
                try
                {
                    isArchived = (oc is IArchivableObject) ? ((IArchivableObject)oc).IsArchiving : false;
                }
                catch (Exception archEx)
                {
                }

                annoRep.IsVersioned.UpdateValue(detectPropChanges, isVersioned);
                annoRep.VersionedViewName.UpdateValue(detectPropChanges, viewName);
                annoRep.IsArchived.UpdateValue(detectPropChanges, isArchived);
                annoRep.HasAttachments.UpdateValue(detectPropChanges, hasAttachments);
                annoRep.FeatureDataset.UpdateValue(detectPropChanges, fds);
                annoRep.FeatureClass.UpdateValue(detectPropChanges, linkedFC);
                // RequireSymbolToBeSelected is stored as the inverse of AllowSymbolOverrides.
                annoRep.RequireSymbolToBeSelected.UpdateValue(detectPropChanges, !annoExt.AllowSymbolOverrides);
                annoRep.CreateWhenFeaturesAdded.UpdateValue(detectPropChanges, annoExt.AutoCreate);
                annoRep.UpdateWhenShapeModified.UpdateValue(detectPropChanges, annoExt.UpdateOnShapeChange);
                annoRep.ReferenceScale.UpdateValue(detectPropChanges, annoExt.ReferenceScale);
                annoRep.GlobalIDField.UpdateValue(detectPropChanges, globalIDField);
                annoRep.IsArcFM.UpdateValue(detectPropChanges, isArcFM);
                annoRep.EditorTracking.UpdateValue(detectPropChanges, editorTracking);
                // A spatial reference is recorded only for classes outside a feature dataset.
                // Those inside use the dataset's reference read in ReadGDB.
                if (string.IsNullOrEmpty(fds) && oc is IGeoDataset)
                    annoRep.SpatialReference.UpdateValue(detectPropChanges, ReadSpatialReference(ref db, ((IGeoDataset)oc).SpatialReference, baseRead));
                var fieldNames = new List<string>();
                // Fields are read one at a time, and a failure is logged and the loop moves on.
                // tableField starts as the index text, so a field that cannot be fetched is
                // reported by number: field 4 is logged as "4".
                for (int f = 0; f < oc.Fields.FieldCount; f++)
                {
                    var tableField = f.ToString();
                    try
                    {
                        var field = oc.Fields.get_Field(f);
                        var fieldCollection = annoRep.Fields;
                        tableField = field.Name;
                        // A field goes to RequiredFields if it is flagged Required, is a standard
                        // annotation field, or is a GlobalID. All other fields go to Fields.
                        if (field.Required || reqFieldNames.Contains(field.Name.ToUpper()) || field.Type == esriFieldType.esriFieldTypeGlobalID)
                            fieldCollection = annoRep.RequiredFields;

                        FieldRep fieldRep = fieldCollection.FirstOrDefault(w => w.Name.ToUpper() == field.Name.ToUpper());

                        if (fieldRep == null)
                        {
                            fieldRep = new FieldRep(annoRep, field.Name) { IsNew = !baseRead, ExistsInSource = baseRead };
                            fieldCollection.Add(fieldRep);
                        }

                        fieldNames.Add(field.Name.ToUpper());
                        detectPropChanges = (!fieldRep.IsNew && !baseRead);
                        ReadFieldProps(field, fieldRep, detectPropChanges);
                        // The entry with SubtypeCode -1 holds the class-level domain and default.
                        // First throws if it is absent, and that exception is caught and logged
                        // for this field.
                        var subProps = fieldRep.SubtypeProperties.First(w => w.SubtypeCode == -1);
                        string domainName = (field.Domain != null) ? field.Domain.Name : "";
                        subProps.Domain.UpdateValue(detectPropChanges, domainName);
                        // A null default value is stored as an empty string. Other defaults are
                        // stored through ToString.
                        string defVal = (field.DefaultValue != null) ? field.DefaultValue.ToString() : "";
                        subProps.DefaultValue.UpdateValue(detectPropChanges, defVal);
                    }
                    catch (Exception ex2)
                    {
                        logger.AddError(string.Format(Properties.Resources.ERR_FIELD_CANNOTOPEN, tableField, annoRep.Name, ex2.Message));
                    }
                }

                //Add symbols
                var symbolCollection = annoExt.SymbolCollection;
                // Only symbol IDs are gathered. A class with no symbol collection passes an empty
                // array to AddSymbols.
                var symbols = new List<int>();
                if (symbolCollection != null)
                {
                    symbolCollection.Reset();
                    ISymbolIdentifier si;
                    while ((si = symbolCollection.Next()) != null)
                    {
                        symbols.Add(si.ID);
                    }
                }
                annoRep.AddSymbols(symbols.ToArray(), baseRead);

                // Label classes are read from the extension's annotation properties. QueryItem
                // returns each item's properties together with its annotation class ID.
                var annoProps = (IAnnotateLayerPropertiesCollection2)((IAnnotationClassExtension)oc.Extension).AnnoProperties;
                var classIDs = new List<int>();
                if (annoProps != null)
                {
                    for (int i = 0; i < annoProps.Count; i++)
                    {
                        int annoClassID;
                        IAnnotateLayerProperties anno;
                        annoProps.QueryItem(i, out anno, out annoClassID);

                        ILabelEngineLayerProperties2 eng = (ILabelEngineLayerProperties2)anno;

                        // Existing label class reps are matched by annotation class ID, not by
                        // name, so renaming a class updates the same rep.
                        AnnoClassRep classRep = annoRep.Classes.FirstOrDefault(w => w.AnnoClassID.Value == annoClassID);
                        var symbol = eng.Symbol;

                        classIDs.Add(annoClassID);

                        if (classRep == null)
                        {
                            classRep = new AnnoClassRep(anno.Class) { IsNew = !baseRead, ExistsInSource = baseRead };
                            annoRep.Classes.Add(classRep);
                        }

                        // Change detection is requested only on a non-base read for a label class
                        // that already existed.
                        detectPropChanges = (!baseRead && !classRep.IsNew);

                        classRep.AnnoClassID.UpdateValue(detectPropChanges, annoClassID);
                        classRep.WhereClause.UpdateValue(detectPropChanges, anno.WhereClause);
                        classRep.CreateUnplacedElements.UpdateValue(false, anno.CreateUnplacedElements);
                        classRep.Expression.UpdateValue(detectPropChanges, eng.Expression);
                        classRep.Parser.UpdateValue(detectPropChanges, eng.ExpressionParser.Name);
                        classRep.SymbolID.UpdateValue(detectPropChanges, eng.SymbolID);
                        classRep.FontName.UpdateValue(detectPropChanges, symbol.Font.Name);
                        classRep.FontSize.UpdateValue(detectPropChanges, Convert.ToDouble(symbol.Size));
                        // The symbol colour is stored as a "#RRGGBB"-style hex string built by
                        // ToHex.
                        classRep.FontColor.UpdateValue(detectPropChanges, ToHex(symbol.Color));

                        // A symbol with no mask style gets halo size 0. Otherwise the mask size is
                        // stored.
                        var mask = (IMask)symbol;
                        if (mask.MaskStyle == esriMaskStyle.esriMSNone)
                            classRep.HaloSize.UpdateValue(detectPropChanges, 0d);
                        else
                            classRep.HaloSize.UpdateValue(detectPropChanges, mask.MaskSize);

                        // Maplex placement records its never-remove-label setting as
                        // PlaceOverlappingLabels. Any other placement engine stores false for both
                        // values.
                        if (eng.OverposterLayerProperties is IMaplexOverposterLayerProperties)
                        {
                            classRep.UsesMaplex.UpdateValue(detectPropChanges, true);
                            classRep.PlaceOverlappingLabels.UpdateValue(detectPropChanges, ((IMaplexOverposterLayerProperties)eng.OverposterLayerProperties).NeverRemoveLabel);

                        }
                        else
                        {
                            classRep.UsesMaplex.UpdateValue(detectPropChanges, false);
                            classRep.PlaceOverlappingLabels.UpdateValue(detectPropChanges, false);

                        }
                    }
                }

                if (!baseRead)
                {
                    // On a non-base read, label classes whose IDs were not returned this time are
                    // flagged as missing.
                    var deletedClasses = annoRep.Classes.Select(w => w.AnnoClassID.Value).Except(classIDs);
                    foreach (var deletedClass in deletedClasses)
                        annoRep.Classes.First(w => w.AnnoClassID.Value == deletedClass).IsMissingFromTarget = true;
                }
                return annoRep;
            }
            catch (Exception ex)
            {
                // The rethrown exception is caught by ReadGDB's general handler and rethrown, so
                // one bad annotation class aborts the entire read.
                throw new Exception("Unable to read annotation class " + name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Formats the packed RGB integer as at least six uppercase hex digits and keeps the last
        /// six. An RGB value of 255 gives "0000FF" and returns "#0000FF". Substring trims longer
        /// results, such as the eight digits of a negative value.
        /// </summary>
        private static string ToHex(IColor color)
        {
            IRgbColor rgb = (IRgbColor)color;
            string x = rgb.RGB.ToString("X6");
            return "#" + x.Substring(x.Length - 6);
        }

        /// <summary>
        /// Scans the relationship classes in which this class is the origin. It returns the first
        /// attachment relationship's name and its destination table name, or two empty strings when
        /// there is none.
        /// </summary>
        private static void GetAttachmentInfo(IObjectClass oc, out string relName, out string tableName)
        {
            IEnumRelationshipClass rels = oc.get_RelationshipClasses(esriRelRole.esriRelRoleOrigin);
            rels.Reset();
            IRelationshipClass rel;
            while ((rel = rels.Next()) != null)
            {
                bool isAtt = (rel is IRelationshipClass3) ?
                    ((IRelationshipClass3)rel).IsAttachmentRelationship
                    : false;
                if (isAtt)
                {
                    relName = UnqualifyName((IDataset)rel);
                    tableName = UnqualifyName((IDataset)rel.DestinationClass);
                    return;
                }
            }
            relName = "";
            tableName = "";
        }

        /// <summary>
        /// Reads one table or feature class into its rep: type, geometry, versioning, attachments,
        /// archiving, network roles, subtypes, fields and per-subtype domains and defaults. Any
        /// failure outside the per-field loop is logged and null is returned, and a rep already
        /// added stays in tables.
        /// </summary>
        private static TableRep LoadObjectClass(DBRep db, ILogger logger, ref List<TableRep> tables, bool baseRead, IObjectClass oc, string fds)
        {
            IClass bClass = oc;
            string objectOwner;
            var name = UnqualifyName((IDataset)oc, out objectOwner);

            try
            {

                TableRep tableRep = tables.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());

                //Get editor tracking
                bool editorTracking = false;
                // Editor tracking is read through a GPUtilities data element. The IDETable cast is
                // unguarded here, so a failure jumps to the outer catch and the class is reported
                // as unreadable.
                if (oc is IClassSchemaEdit4)
                {
                    logger.AddDebug("Reading Editor Tracking");
                    IClassSchemaEdit4 edit = oc as IClassSchemaEdit4;
                    GPUtilitiesClass tools = new GPUtilitiesClass();
                    var elem = tools.MakeDataElementFromNameObject(((IDataset)oc).FullName);
                    var ts = (IDETable)elem;

                    if (ts is IDEEditorTracking)
                    {
                        IDEEditorTracking ed = (IDEEditorTracking)elem;
                        editorTracking = ed.EditorTrackingEnabled;
                    }
                }

                logger.AddDebug("Checking for ArcFM");
                //Check for ArcFM
                bool isArcFM = false;
                // The extension CLSID is upper-cased before lookup, so a lower-case GUID still
                // matches an ArcFM ID.
                if (oc.EXTCLSID != null)
                {
                    var extId = ((IUID)oc.EXTCLSID).Value.ToString();
                    if (ArcFMClassIDs.Contains(extId.ToUpper()))
                        isArcFM = true;
                }

                // Object classes keep "N/A" geometry. Annotation and dimension feature classes get
                // their own type names, and only plain feature classes read geometry type and Z/M
                // flags.
                var type = "Object Class";
                var geomType = "N/A";
                bool hasZ = false, hasM = false;
                if (oc is IFeatureClass)
                {
                    if (oc.Extension is IAnnotationClassExtension)
                        type = "Annotation Feature Class";
                    else if (oc.Extension is IDimensionClassExtension)
                        type = "Dimension Feature Class";
                    else
                    {
                        type = "Feature Class";
                        geomType = GetShapeType(((IFeatureClass)oc).ShapeType);

                        //Check geometry properties
                        logger.AddDebug("Reading Geometry Properties");
                        var shapeFieldName = ((IFeatureClass)oc).ShapeFieldName;
                        // Z and M flags come from the shape field's geometry definition. They stay
                        // false if there is no shape field name or no geometry definition.
                        if (!string.IsNullOrEmpty(((IFeatureClass)oc).ShapeFieldName))
                        {
                            var geomField = oc.Fields.get_Field(oc.Fields.FindField(shapeFieldName));
                            if (geomField != null && geomField.GeometryDef != null)
                            {
                                var geomDef = geomField.GeometryDef;
                                hasM = geomDef.HasM;
                                hasZ = geomDef.HasZ;
                            }
                        }
                    }
                }

                //Check subtype
                ISubtypes sub = oc as ISubtypes;
                // Stays empty when the class has no subtypes.
                var subtypeField = "";
                if (sub != null)
                {
                    if (sub.HasSubtype)
                    {
                        subtypeField = sub.SubtypeFieldName;
                    }
                }

                if (tableRep == null)
                {
                    tableRep = new TableRep(name) { IsNew = !baseRead, ExistsInSource = baseRead };
                    tables.Add(tableRep);
                }
                // Change detection is requested only on a non-base read of a table that already
                // existed.
                var detectPropChanges = (!tableRep.IsNew && !baseRead);
                logger.AddDebug("Reading Indexes");
                //Indexes
                LoadIndexes(oc, baseRead, tableRep.Indexes);
                tableRep.Alias.UpdateValue(detectPropChanges, oc.AliasName);
                // On a non-base read a newly found table gets a null owner, while existing tables
                // and every base-read table get the parsed owner.
                tableRep.Owner = (tableRep.IsNew) ? null : objectOwner;
                tableRep.Type.UpdateValue(detectPropChanges, type);
                tableRep.GeometryType.UpdateValue(detectPropChanges, geomType);
                tableRep.MValues.UpdateValue(detectPropChanges, hasM);
                tableRep.ZValues.UpdateValue(detectPropChanges, hasZ);

                // Null means versioning does not apply, which is kept apart from a class that is
                // simply not registered.
                bool? isVersioned = (oc is IVersionedObject) ? ((IVersionedObject)oc).IsRegisteredAsVersioned : (bool?)null;
                string viewName = null;
                if (isVersioned == true)
                {
                    string versionedViewName = ((IVersionedView)oc).VersionedViewName;
                    if (!string.IsNullOrEmpty(versionedViewName))
                    {
                        string owner;
                        viewName = UnqualifyName(((IDataset)oc).Workspace, versionedViewName, out owner);
                    }
                }

                tableRep.IsVersioned.UpdateValue(detectPropChanges, isVersioned);
                tableRep.VersionedViewName.UpdateValue(detectPropChanges, viewName);

                logger.AddDebug("Reading Attachments");
                bool hasAttachments = false;

                try
                {
                    // Attachments are checked only for classes with an ObjectID. Lookup failures
                    // are swallowed and leave hasAttachments false.
                    hasAttachments = (bClass.HasOID && oc is ITableAttachments) ? ((ITableAttachments)oc).HasAttachments : false;
                    if (hasAttachments)
                    {
                        string attName, attachTable;
                        GetAttachmentInfo(oc, out attName, out attachTable);
                        // The attachment table name is recorded so ReadGDB skips or removes that
                        // table rather than listing it as a regular table.
                        db.AttachmentDatasets.Add(attachTable);
                    }
                }
                catch (Exception attEx)
                {
                }

                // Stays null when the class is not archivable or the query throws. The annotation
                // reader uses false instead.
                bool? isArchived = null;
                try
                {
                    isArchived = (oc is IArchivableObject) ? ((IArchivableObject)oc).IsArchiving : (bool?)null;
                }
                catch (Exception archEx)
                {
                }


                tableRep.HasAttachments.UpdateValue(detectPropChanges, hasAttachments);
                tableRep.IsArchived.UpdateValue(detectPropChanges, isArchived);
                tableRep.FeatureDataset.UpdateValue(detectPropChanges, fds);
                // IsGeodatabase is taken to be whether the class has an ObjectID field.
                tableRep.IsGeodatabase.UpdateValue(detectPropChanges, bClass.HasOID);
                tableRep.EditorTracking.UpdateValue(detectPropChanges, editorTracking);
                tableRep.IsArcFM.UpdateValue(detectPropChanges, isArcFM);
                tableRep.SubtypeField.UpdateValue(detectPropChanges, subtypeField);
                // As with annotation classes, only classes outside a feature dataset record their
                // own spatial reference.
                if (string.IsNullOrEmpty(fds) && oc is IGeoDataset)
                    tableRep.SpatialReference.UpdateValue(detectPropChanges, ReadSpatialReference(ref db, ((IGeoDataset)oc).SpatialReference, baseRead));

                //Token globalID field for ArcFM discrimination
                string globalIDField = "";
                for (int f = 0; f < oc.Fields.FieldCount; f++)
                {
                    if (oc.Fields.get_Field(f).Type == esriFieldType.esriFieldTypeGlobalID)
                    {
                        globalIDField = oc.Fields.get_Field(f).Name;
                    }
                }
                tableRep.GlobalIDField.UpdateValue(detectPropChanges, globalIDField);

                logger.AddDebug("Reading Geometric Network Properties");
                var networkSource = "";
                string ancSource;
                // Returns the network's bare name plus the feature and ancillary role strings, or
                // three empty strings for classes outside a network.
                var gnName = GetGeometricNetwork(oc, out networkSource, out ancSource);
                tableRep.GeometricNetwork.UpdateValue(detectPropChanges, gnName);
                tableRep.NetworkRole.UpdateValue(detectPropChanges, networkSource);
                tableRep.AncillaryRole.UpdateValue(detectPropChanges, ancSource);


                logger.AddDebug("Reading Subtypes");
                //Read subtypes
                if (sub != null && sub.HasSubtype)
                {
                    int stc;
                    var subs = sub.Subtypes;
                    subs.Reset();
                    var readSubCodes = new List<int>();
                    string subtypeName;
                    // Iteration ends at the first null or empty subtype name. Each code is matched
                    // against existing subtype reps.
                    while (!string.IsNullOrEmpty(subtypeName = subs.Next(out stc)))
                    {
                        TableSubtypeRep subtypeRep = tableRep.Subtypes.FirstOrDefault(w => w.SubtypeCode == stc);
                        if (subtypeRep == null)
                        {
                            subtypeRep = new TableSubtypeRep(tableRep.Name, stc) { IsNew = !baseRead, ExistsInSource = baseRead };
                            tableRep.Subtypes.Add(subtypeRep);
                        }
                        readSubCodes.Add(stc);

                        detectPropChanges = (!baseRead && !subtypeRep.IsNew);
                        subtypeRep.Description.UpdateValue(detectPropChanges, subtypeName);
                    }

                    if (!baseRead)
                    {
                        // Code -1 is excluded because it holds class-level entries, not a real
                        // subtype, and must never be flagged as missing.
                        var deleted = tableRep.Subtypes.Where(w => w.SubtypeCode != -1).Select(w => w.SubtypeCode).Except(readSubCodes);
                        foreach (var deletedSubtypeCode in deleted)
                            tableRep.Subtypes.First(w => w.SubtypeCode == deletedSubtypeCode).IsMissingFromTarget = true;
                    }
                }

                //Find existing fields
                logger.AddDebug("Reading Fields");
                var fieldNames = new List<string>();
                for (int f = 0; f < oc.Fields.FieldCount; f++)
                {
                    var tableField = f.ToString();
                    try
                    {
                        var field = oc.Fields.get_Field(f);
                        tableField = field.Name;
                        var fieldCollection = tableRep.Fields;
                        // Only fields flagged Required and GlobalID fields go to RequiredFields.
                        // Unlike annotation classes, there is no extra list of standard names.
                        if (field.Required || field.Type == esriFieldType.esriFieldTypeGlobalID)
                            fieldCollection = tableRep.RequiredFields;

                        FieldRep fieldRep = fieldCollection.FirstOrDefault(w => w.Name.ToUpper() == field.Name.ToUpper());

                        if (fieldRep == null)
                        {
                            fieldRep = new FieldRep(tableRep, field.Name) { IsNew = !baseRead, ExistsInSource = baseRead };
                            fieldCollection.Add(fieldRep);
                        }

                        fieldNames.Add(field.Name.ToUpper());

                        detectPropChanges = (!fieldRep.IsNew && !baseRead);
                        ReadFieldProps(field, fieldRep, detectPropChanges);
                        var subFieldProps = fieldRep.SubtypeProperties.First(w => w.SubtypeCode == -1);
                        string domainName = (field.Domain != null) ? field.Domain.Name : "";
                        subFieldProps.Domain.UpdateValue(detectPropChanges, domainName);
                        string defVal = (field.DefaultValue != null) ? field.DefaultValue.ToString() : "";
                        subFieldProps.DefaultValue.UpdateValue(detectPropChanges, defVal);
                        // Each real subtype gets its own domain and default for this field, read
                        // through ISubtypes. A null domain or default is stored as an empty
                        // string.
                        foreach (TableSubtypeRep subtypeRep in tableRep.Subtypes.Where(w => w.SubtypeCode != -1))
                        {
                            IDomain domain = sub.get_Domain(subtypeRep.SubtypeCode, field.Name);
                            object defVal2 = sub.get_DefaultValue(subtypeRep.SubtypeCode, field.Name);
                            domainName = (domain != null) ? domain.Name : "";
                            defVal = (defVal2 != null) ? defVal2.ToString() : "";

                            // Change detection here needs both the field and the subtype to have
                            // existed already, so a new subtype on an old field is not compared.
                            detectPropChanges = (!fieldRep.IsNew && !subtypeRep.IsNew && !baseRead);
                            FieldSubtypeRep propRep = fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == subtypeRep.SubtypeCode);

                            if (propRep == null)
                            {
                                // A new field-subtype entry takes its IsNew state from its
                                // subtype.
                                propRep = new FieldSubtypeRep(fieldRep, subtypeRep) { IsNew = subtypeRep.IsNew };
                                fieldRep.SubtypeProperties.Add(propRep);
                            }
                            propRep.Domain.UpdateValue(detectPropChanges, domainName);
                            propRep.DefaultValue.UpdateValue(detectPropChanges, defVal);
                        }
                    }
                    catch (Exception ex2)
                    {
                        logger.AddError(string.Format(Properties.Resources.ERR_FIELD_CANNOTOPEN, tableField, tableRep.Name, ex2.Message));
                    }
                }
                if (!baseRead)
                {
                    // On a non-base read, every field rep, required or not, whose name was not
                    // read this time is flagged as missing.
                    var deletedFields = tableRep.AllFields.Select(w => w.Name.ToUpper())
                                                          .Except(fieldNames);
                    foreach (var deletedFieldName in deletedFields)
                    {
                        var fieldRep = tableRep.AllFields.First(w => w.Name.ToUpper() == deletedFieldName);
                        fieldRep.IsMissingFromTarget = true;
                    }
                }

                return tableRep;
            }
            catch (Exception ex)
            {
                // Logs the class name with the error and returns null, so ReadGDB neither records
                // the name nor reads ArcFM data for it.
                logger.AddError(string.Format(Properties.Resources.ERR_OC_CANNOTOPEN, name, ex.Message));
                return null;
            }
            }

        /// <summary>
        /// Copies one field's type, length, precision and scale, nullability, alias and required
        /// flag into its rep.
        /// </summary>
        private static void ReadFieldProps(IField field, FieldRep fieldRep, bool detectChanges)
        {
            fieldRep.Type.UpdateValue(detectChanges, GetFieldType(field.Type));
            fieldRep.Length.UpdateValue(detectChanges, field.Length);

            string precScale = "";
            // Precision and scale are written only when either is non-zero, as "precision,scale":
            // 38 and 8 give "38,8". When both are zero the stored value is left untouched.
            if (field.Precision != 0 || field.Scale != 0)
            {
                precScale = string.Format("{0},{1}", field.Precision, field.Scale);
                fieldRep.PrecisionScale.UpdateValue(detectChanges, precScale);
            }
            fieldRep.AllowNulls.UpdateValue(detectChanges, field.IsNullable);
            fieldRep.Alias.UpdateValue(detectChanges, field.AliasName);
            // IsRequired is only ever set to true here and is never cleared.
            if (field.Required)
                fieldRep.IsRequired = field.Required;
        }


        /// <summary>
        /// Class model names come from the model name helper. Field model names are read only for
        /// fields in tableRep.Fields, so required fields get none.
        /// </summary>
        private static void ReadModelNames(DBRep db, IObjectClass oc, bool baseRead, BaseTableRep tableRep)
        {
            MMModelNameHelper helper = new MMModelNameHelper();
            var modelNames = helper.GetModelNames(oc);
            tableRep.AddModelNames(modelNames, baseRead);

            for (int i = 0; i < oc.Fields.FieldCount; i++)
            {
                var field = oc.Fields.get_Field(i);
                var fieldRep = tableRep.Fields.FirstOrDefault(w => w.Name.ToUpper() == field.Name.ToUpper());
                if (fieldRep == null) continue;
                var fieldNames = helper.GetFieldModelNames(oc, field);
                fieldRep.AddModelNames(fieldNames, baseRead);
            }
        }

        private static IEnumerable<string> GetValues(IEnumBSTR vals)
        {
            List<string> readValues = new List<string>();
            vals.Reset();
            string val;
            while ((val = vals.Next()) != null)
            {
                readValues.Add(val);
            }

            return readValues;
        }

        /// <summary>
        /// For relationship classes only the ArcFM programs are read into the rep's events.
        /// </summary>
        private static void ReadArcFMProperties(DBRep db, IRelationshipClass rc, bool baseRead, RelationshipClassRep relRep)
        {
            MMPropertiesHelper helper = new MMPropertiesHelper();
            DARelationshipClass daProps = helper.GetProperties(rc);

            //Programs
            ProcessEvents(daProps.Programs, baseRead, relRep.Events);

        }

        /// <summary>
        /// Reads the ArcFM display field and, for each ArcFM subtype, field settings and programs.
        /// It relies on the subtype and field-subtype reps LoadObjectClass created earlier.
        /// Problems are added to db.Errors rather than thrown.
        /// </summary>
        private static void ReadArcFMProperties(DBRep db, IObjectClass oc, bool baseRead, BaseTableRep tableRep)
        {
            MMPropertiesHelper helper = new MMPropertiesHelper();
            DAObjectClass daProps = helper.GetProperties(oc);
            bool detectPropChanges = !baseRead;
            tableRep.FMDisplayField.UpdateValue(detectPropChanges, daProps.DisplayField);

            //Subtypes
            foreach (DASubtype mmSubtype in daProps.Subtypes)
            {
                // An ArcFM subtype with no geodatabase subtype rep is reported and skipped.
                TableSubtypeRep subtype = tableRep.Subtypes.FirstOrDefault(w => w.SubtypeCode == mmSubtype.Code);
                if (subtype == null)
                {
                    db.Errors.Add("Table: " + tableRep.Name + " subtype " + mmSubtype.Code.ToString() + " has ArcFM entries but no Geodatabase");
                    continue;
                }
                // Duplicates are detected only on a base read. AlreadyRead set during the base
                // read does not block the target read.
                if (baseRead && subtype.AlreadyRead)
                {
                    db.Errors.Add("Table: " + tableRep.Name + " subtype " + subtype.SubtypeCode.ToString() + " has duplicate ArcFM entries");
                    continue;
                }

                subtype.AlreadyRead = true;

                //Fields
                int index = 0;
                // index counts only fields that matched both a rep and a subtype entry, so skipped
                // fields do not use up a position. For ArcFM fields A, X (no rep) and B, A gets 1
                // and B gets 2.
                foreach (DAField mmField in mmSubtype.Fields)
                {
                    FieldRep fieldRep = tableRep.Fields.FirstOrDefault(w => w.Name.ToUpper() == mmField.Name.ToUpper());
                    if (fieldRep == null)
                    {
                        continue;
                    }

                    FieldSubtypeRep fieldProps = fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == mmSubtype.Code);
                    if (fieldProps == null)
                    {
                        continue;
                    }

                    // Field-level change detection needs the field rep to have existed before this
                    // non-base read.
                    detectPropChanges = (!baseRead && !fieldRep.IsNew);

                    index++;
                    fieldProps.Index.UpdateValue(detectPropChanges, index);
                    fieldProps.Visible.UpdateValue(detectPropChanges, mmField.Visible);
                    fieldProps.Editable.UpdateValue(detectPropChanges, mmField.Editable);
                    fieldProps.AllowNulls.UpdateValue(detectPropChanges, mmField.AllowNulls);
                    fieldProps.AllowMassUpdate.UpdateValue(detectPropChanges, mmField.AllowMassUpdate);
                    fieldProps.ClearOnCreate.UpdateValue(detectPropChanges, mmField.ClearOnCreate);

                    // Programs are attached at three levels: per field here, per subtype after the
                    // loop, and per relationship class elsewhere.
                    ProcessEvents(mmField.Programs, baseRead, fieldProps.Events);
                }

                //Programs
                ProcessEvents(mmSubtype.Programs, baseRead, subtype.Events);
            }


        }

        /// <summary>
        /// Converts each program to a ProgramRep with its mapped type, UID and name, then hands the
        /// whole list to the event rep in one AddCollection call. Program types not listed in the
        /// switch keep the initial FeatureCreate.
        /// </summary>
        private static void ProcessEvents(IEnumerable<DAProgram> programs, bool baseRead, FMEventsRep eventRep)
        {
            var readPrograms = new List<ProgramRep>();
            foreach (var prog in programs)
            {
                FMEventsRep.ProgramType pt = FMEventsRep.ProgramType.FeatureCreate;
                switch (prog.Type)
                {
                    case DAProgram.ProgramType.FeatureCreateExecuted: pt = FMEventsRep.ProgramType.FeatureCreate; break;
                    case DAProgram.ProgramType.FeatureUpdateExecuted: pt = FMEventsRep.ProgramType.FeatureUpdate; break;
                    case DAProgram.ProgramType.FieldCheckCustomExecuted: pt = FMEventsRep.ProgramType.CustomFieldEditor; break;
                    case DAProgram.ProgramType.FieldCheckFieldExecuted: pt = FMEventsRep.ProgramType.FieldValidationRule; break;
                    case DAProgram.ProgramType.FieldCheckValidationExecuted: pt = FMEventsRep.ProgramType.ValidationRule; break;
                    case DAProgram.ProgramType.FeatureDeleteExecuted: pt = FMEventsRep.ProgramType.FeatureDelete; break;
                    case DAProgram.ProgramType.AbandonExecuted: pt = FMEventsRep.ProgramType.Abandon; break;
                    case DAProgram.ProgramType.EditTaskUpdateExecuted: pt = FMEventsRep.ProgramType.EditTask; break;
                    case DAProgram.ProgramType.RelationshipCreateExecuted: pt = FMEventsRep.ProgramType.RelationshipCreate; break;
                    case DAProgram.ProgramType.RelationshipExecuted: pt = FMEventsRep.ProgramType.RelationshipUpdate; break;
                    case DAProgram.ProgramType.RelationshipDeleteExecuted: pt = FMEventsRep.ProgramType.RelationshipDelete; break;
                    case DAProgram.ProgramType.RelationshipCreateBackwardExecuted: pt = FMEventsRep.ProgramType.RelationshipDelete; break;
                    case DAProgram.ProgramType.MobileFeatureUpdate: pt = FMEventsRep.ProgramType.MobileFeatureUpdate; break;
                    case DAProgram.ProgramType.MobileFeatureDelete: pt = FMEventsRep.ProgramType.MobileFeatureDelete; break;
                }
                ProgramRep progRep = new ProgramRep(pt, prog.UID, prog.Name);
                readPrograms.Add(progRep);
            }

            // The first argument is true on a non-base read, matching the change-detection flag
            // used elsewhere.
            eventRep.AddCollection(!baseRead, readPrograms);
        }

        /// <summary>
        /// Convenience overload that returns only the bare name and drops the owner.
        /// </summary>
        private static string UnqualifyName(IDataset dataset)
        {
            string owner;
            return UnqualifyName(dataset, out owner);
        }


        /// <summary>
        /// Empty strings come back for classes that are not network classes or have no geometric
        /// network. Otherwise the role enums are converted to text by the FeatureTypes and
        /// AncillaryRole helpers.
        /// </summary>
        private static string GetGeometricNetwork(IObjectClass fc, out string networkSource, out string ancillaryRole)
        {
            if (fc is INetworkClass)
            {
                INetworkClass ncls = (INetworkClass)fc;
                if (ncls.GeometricNetwork != null)
                {
                    FeatureTypes net = new FeatureTypes();
                    AncillaryRole anc = new AncillaryRole();
                    networkSource = net.ValueToString(ncls.FeatureType);
                    ancillaryRole = anc.ValueToString(ncls.NetworkAncillaryRole);
                    return Utils.UnqualifyName((IDataset)ncls.GeometricNetwork);
                }
            }

            networkSource = "";
            ancillaryRole = "";
            return "";
        }

        /// <summary>
        /// Networks are collected by asking for index 0, 1, 2 and so on until the call throws. With
        /// two networks, indices 0 and 1 succeed and 2 throws, giving a list of two.
        /// </summary>
        private static List<IGeometricNetwork> GetNetworks(IFeatureDataset fds)
        {
            var networks = new List<IGeometricNetwork>();
            INetworkCollection nc = (INetworkCollection)fds;
            int i = 0;
            while (true)
            {
                try
                {
                    var network = nc.get_GeometricNetwork(i);
                    networks.Add(network);
                }
                catch (Exception ex)
                { break; }
                i++;
            }
            return networks;
        }

        /// <summary>
        /// For each geometric network in the dataset, edge and junction rules are built into fresh
        /// lists and stored in db under the network's bare name.
        /// </summary>
        private static void ReadConnectivity(DBRep dbRep, ILogger logger, IFeatureDataset fds, bool baseRead)
        {
            var networks = GetNetworks(fds);
            foreach (var network in networks)
            {
                string gnName = Utils.UnqualifyName((IDataset)network);
                logger.AddDebug("Exporting rules for network: " + gnName);
                var edgeCollection = new List<EdgeRuleRep>();
                var junctionCollection = new List<JunctionRuleRep>();
                GeoNetReader.BuildAllRules(network, logger, edgeCollection, junctionCollection);
                logger.AddDebug(string.Format("Edge Rule Count: {0}, Junction Rule Count: {1}", edgeCollection.Count(), junctionCollection.Count()));
                dbRep.GNEdgeRules.AddCollection(!baseRead, gnName, edgeCollection);
                dbRep.GNJunctionRules.AddCollection(!baseRead, gnName, junctionCollection);
            }
        }

        /// <summary>
        /// Returns the bare name of each network's orphan junction feature class. It returns an
        /// empty list when the dataset has no networks.
        /// </summary>
        private static IEnumerable<string> GetOrphanedJunctionDatasets(IFeatureDataset fds)
        {
            var networks = GetNetworks(fds);
            var junctionDatasets = new List<string>();
            if (networks.Count() > 0)
            {
                foreach (var network in networks)
                {
                    if (network.OrphanJunctionFeatureClass != null)
                    {
                        string name = UnqualifyName((IDataset)network.OrphanJunctionFeatureClass);

                        junctionDatasets.Add(name);
                    }
                }
            }

            return junctionDatasets;
        }

        /// <summary>
        /// ParseTableName splits a qualified name into catalog, schema and table. The catalog is
        /// discarded and the schema becomes the owner, so "GIS.POLES" gives owner "GIS" and name
        /// "POLES".
        /// </summary>
        private static string UnqualifyName(IWorkspace ws, IDatasetName dataset, out string owner)
        {
            ISQLSyntax s = (ISQLSyntax)ws;
            s.ParseTableName(dataset.Name, out string cat, out string sch, out string name);


            owner = sch;
            return name;
        }

        /// <summary>
        /// Same parse, using the workspace the dataset itself belongs to rather than one passed in.
        /// </summary>
        private static string UnqualifyName(IDataset dataset, out string owner)
        {
            IWorkspace ws = dataset.Workspace;
            ISQLSyntax s = (ISQLSyntax)ws;
            s.ParseTableName(dataset.Name, out string cat, out string sch, out string name);
            owner = sch;
            return name;
        }

        /// <summary>
        /// String overload, used for versioned view names that are not dataset name objects.
        /// </summary>
        private static string UnqualifyName(IWorkspace ws, string dsName, out string owner)
        {
            ISQLSyntax s = (ISQLSyntax)ws;
            s.ParseTableName(dsName, out string cat, out string sch, out string name);

            owner = sch;
            return name;
        }
        /// <summary>
        /// Only polyline, polygon and point have their own names. Every other geometry type is
        /// "Other".
        /// </summary>
        private static string GetShapeType(esriGeometryType shapeType)
        {
            switch (shapeType)
            {
                case esriGeometryType.esriGeometryPolyline: return "Polyline";
                case esriGeometryType.esriGeometryPolygon: return "Polygon";
                case esriGeometryType.esriGeometryPoint: return "Point";
                default: return "Other";
            }
        }

        /// <summary>
        /// Field types not listed in the switch map to an empty string.
        /// </summary>
        private static string GetFieldType(esriFieldType fieldType)
        {
            switch (fieldType)
            {
                case esriFieldType.esriFieldTypeBlob: return "Blob";
                case esriFieldType.esriFieldTypeDate: return "Date";
                case esriFieldType.esriFieldTypeDouble: return "Double";
                case esriFieldType.esriFieldTypeGeometry: return "Geometry";
                case esriFieldType.esriFieldTypeGlobalID: return "Global ID";
                case esriFieldType.esriFieldTypeGUID: return "Guid";
                case esriFieldType.esriFieldTypeInteger: return "Long Integer";
                case esriFieldType.esriFieldTypeOID: return "Object ID";
                case esriFieldType.esriFieldTypeRaster: return "Raster";
                case esriFieldType.esriFieldTypeSingle: return "Float";
                case esriFieldType.esriFieldTypeSmallInteger: return "Short Integer";
                case esriFieldType.esriFieldTypeString: return "Text";
                case esriFieldType.esriFieldTypeXML: return "XML";
                default: return "";
            }
        }

        /// <summary>
        /// Recursive fallback counter over name enumerations. It counts tables, feature classes and
        /// relationship classes, and descends into each feature dataset's feature class,
        /// relationship class and table names. The owner test is skipped when the requested owner
        /// is empty, and a name that fails is logged and not counted.
        /// </summary>
        private static void GetDSCount(IWorkspace ws, ILogger logger, string owner, IEnumDatasetName datasets, ref int count)
        {
            if (datasets == null) return;
            datasets.Reset();
            IDatasetName c = null;
            while ((c = datasets.Next()) != null)
            {
                var name = c.Name;
                try
                {
                    UnqualifyName(ws, c, out string dsOwner);
                    if (!string.IsNullOrEmpty(owner) && owner.ToUpper() != dsOwner.ToUpper())
                        continue;

                    if (c.Type == esriDatasetType.esriDTTable || c.Type == esriDatasetType.esriDTFeatureClass
                        || c.Type == esriDatasetType.esriDTRelationshipClass)
                    {
                        count++;
                    }
                    if (c.Type == esriDatasetType.esriDTFeatureDataset)
                    {
                        IFeatureDatasetName fds = (IFeatureDatasetName)c;

                        // Each list inside the feature dataset is counted with the same owner rule
                        // and adds to the same running total.
                        GetDSCount(ws, logger, owner, fds.FeatureClassNames, ref count);
                        GetDSCount(ws, logger, owner, fds.RelationshipClassNames, ref count);
                        GetDSCount(ws, logger, owner, fds.TableNames, ref count);
                    }
                }
                catch (Exception ex)
                {
                    logger.AddError(string.Format(Properties.Resources.ERR_DSNAME_CANNOTOPEN, name, ex.Message));
                    continue;
                }
        }
        }

        /// <summary>
        /// Tries the dataset-count query from SQLUtils first. On any exception it falls back to
        /// enumerating dataset names recursively. Either way the result only sets the progress
        /// maximum.
        /// </summary>
        private static int GetDSCount(IWorkspace ws, ILogger logger, string owner)
        {
            try
            {
                logger.AddDebug("Querying items table");
                var tableNames = SQLUtils.GetDatasetsOfType(ws, owner, "Table", "Feature Class", "Relationship Class");
                logger.AddDebug("Successfully queried items table");
                return tableNames.Count();
            }
            catch (Exception ex)
            {
                IEnumDatasetName ds = ws.get_DatasetNames(esriDatasetType.esriDTAny);
                int count = 0;
                GetDSCount(ws, logger, owner, ds, ref count);
                return count;
            }
        }
        }
}
