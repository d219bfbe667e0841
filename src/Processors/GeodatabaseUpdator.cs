/*
 * Applies schema changes from an in-memory model of a geodatabase to an ArcObjects workspace
 * through overrides of the base updater. The model covers domains, tables, fields, subtypes,
 * relationship classes, feature datasets and annotation classes. Each override takes names or
 * model objects and opens its target through one of three single-entry caches: last table, last
 * feature dataset and last domain. It then edits the target through ArcObjects interfaces, logs a
 * message and usually calls IncrementChangeCount(1). Many overrides catch exceptions and log them,
 * so a failure ends only that one change, and create methods prime the caches so follow-up edits
 * on the same object reuse it. Retyping a field goes through a temporary column and SQL UPDATE
 * statements, and annotation edits end with UpdateProperties so the new label settings are stored.
 */
using SelviTix.Modeler.Core.API;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelviTix.Modeler.Core.Processors;
using SelviTix.Modeler.Utilities;
using SelviTix.Modeler.Core.Config;

namespace SelviTix.Modeler.Core.Processors
{
    /// <summary>
    /// Holds no workspace or model of its own: every method works on the base's _workspace and _db,
    /// plus the three caches below that remember the last object each lookup returned.
    /// </summary>
    internal class GeodatabaseUpdator : BaseGeodatabaseUpdator
    {
        /// <summary>
        /// Cache for GetDomain(string). It is set by both domain creators and by every lookup that
        /// misses, including to whatever get_DomainByName returns, so a later call with the same
        /// name skips the workspace query.
        /// </summary>
        IDomain _lastDomain = null;
        /// <summary>
        /// Cache for GetFeatureDataset. CreateFeatureDataset also stores its new dataset here, so
        /// feature classes created right after it into the same dataset reuse the object instead of
        /// reopening it.
        /// </summary>
        IFeatureDataset _lastFDS = null;
        /// <summary>
        /// Cache for GetTable. CreateTable and CreateAnnotationFC store the class they create here,
        /// so the edits that follow on the same name (global ID, subtypes, defaults) do not reopen
        /// it.
        /// </summary>
        ITable _lastTable = null;

        /// <summary>
        /// Passes everything to the base; the caches start empty and fill on first use.
        /// </summary>
        public GeodatabaseUpdator(DBRep db, GDMProject project, GDMEnvironment environment, ILogger log) 
            : base(db, project, environment, log)
        {
        }

        protected override void AddCodedValueDomain(DomainRep domainRep)
        {
            // The domain's FieldType is set before any code is added, because GetObject converts
            // each model value according to that type.
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAIN_ADD, domainRep.Name));
            IWorkspaceDomains domainWorkspace = (IWorkspaceDomains)_workspace;
            IDomain newDomain = null;
            newDomain = new CodedValueDomain();
            ICodedValueDomain actualDomain = (ICodedValueDomain)newDomain;
            newDomain.Name = domainRep.Name;
            newDomain.FieldType = GetFieldType(domainRep.Type.Value);
            newDomain.Description = domainRep.Description.Value;
            // Values flagged as deleted in the model are skipped, so a domain built from a model
            // that has removed codes never receives them.
            foreach (DomainValueRep domvalDef in domainRep.Values)
            {
                if (!domvalDef.IsDeletedAnyWay)
                {
                    // Example: with FieldType SmallInteger, the model value "3" becomes the short
                    // 3. An empty value becomes DBNull, and text such as "x" throws a
                    // FormatException out of this method, since nothing here catches it.
                    object valInit = GetObject(newDomain.FieldType, domvalDef.Value);
                    actualDomain.AddCode(valInit, domvalDef.Description.Value);
                }
            }
            // The domain reaches the geodatabase only here, after all its codes are in place;
            // nothing here catches a failure from this call.
            domainWorkspace.AddDomain(newDomain);
            IncrementChangeCount(1);
            // Caching the new domain lets AddDomainValue or SortDomain called next for the same
            // name skip get_DomainByName.
            _lastDomain = newDomain;
        }


        /// <summary>
        /// Maps a model type name to an ArcObjects field type for CreateField and RecreateField.
        /// The name is upper-cased first, so "Long Integer" and "LONG INTEGER" both give
        /// esriFieldTypeInteger. Names not listed, such as an object ID or geometry type, throw.
        /// </summary>
        private esriFieldType GetCopyFieldType(string fieldType)
        {
            switch (fieldType.ToUpper())
            {
                case ("DOUBLE"):
                    return esriFieldType.esriFieldTypeDouble;
                case "DATE":
                    return esriFieldType.esriFieldTypeDate;
                case "GUID":
                    return esriFieldType.esriFieldTypeGUID;
                case ("LONG INTEGER"):
                    return esriFieldType.esriFieldTypeInteger;
                case ("FLOAT"):
                    return esriFieldType.esriFieldTypeSingle;
                case ("SHORT INTEGER"):
                    return esriFieldType.esriFieldTypeSmallInteger;
                case ("TEXT"):
                    return esriFieldType.esriFieldTypeString;
                case ("BLOB"):
                    return esriFieldType.esriFieldTypeBlob;
                default:
                    throw new Exception("Unsupported Field Type");
            }
        }
        
        
        /// <summary>
        /// Builds a range domain from separate arguments instead of a DomainRep. The bounds are
        /// stored as given; nothing here compares minValue with maxValue.
        /// </summary>
        protected override void AddRangeDomain(string domainName, string domainType, double minValue, double maxValue, string domainDesc)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAIN_ADD, domainName));
            IWorkspaceDomains domainWorkspace = (IWorkspaceDomains)_workspace;
            IDomain newDomain = new RangeDomain();
            IRangeDomain actualDomain = (IRangeDomain)newDomain;
            newDomain.Name = domainName;
            newDomain.FieldType = GetFieldType(domainType);
            newDomain.Description = domainDesc;
            actualDomain.MinValue = minValue;
            actualDomain.MaxValue = maxValue;
            // The domain is added to the workspace only after both bounds are set, and then cached
            // like a coded value domain.
            domainWorkspace.AddDomain(newDomain);
            IncrementChangeCount(1);
            _lastDomain = newDomain;
        }

        /// <summary>
        /// Returns the cached table when its name matches; otherwise it opens the table by name and
        /// replaces the cache, so switching back and forth between two tables reopens each one
        /// every time.
        /// </summary>
        private ITable GetTable(string name)
        {
            // The cached table's name is passed through Utils.UnqualifyName and compared with == ,
            // which is ordinal and case-sensitive, so "parcels" does not hit a cache holding
            // "Parcels".
            if (_lastTable != null && Utils.UnqualifyName(_lastTable as IDataset) == name)
                return _lastTable;

            _lastTable = ((IFeatureWorkspace)_workspace).OpenTable(name);
            return _lastTable;
        }

        /// <summary>
        /// FindField returns -1 when the name is absent and 0 is a valid index, which is why the
        /// test is "&gt; -1". A missing field gives null rather than an exception.
        /// </summary>
        private IField GetField(ITable table, string name)
        {
            if (table.Fields.FindField(name) > -1)
            {
                return table.Fields.get_Field(table.Fields.FindField(name));
            }
            return null;
        }
        /// <summary>
        /// Walks every table, field and subtype entry in the model and clears each use of
        /// domainName, both in the geodatabase and in the model itself.
        /// </summary>
        protected override void RemoveDomainReferences(string domainName)
        {
            foreach (TableRep table in _db.Tables)
            {
                foreach (FieldRep field in table.Fields)
                {
                    foreach (FieldSubtypeRep fieldsubtype in field.SubtypeProperties)
                    {
                        if (fieldsubtype.Domain.Value == domainName)
                        {
                            ITable tbl = GetTable(table.Name);
                            IField flld = GetField(tbl, field.Name);
                            // Subtype code -1 marks the field-level setting. ChangeDomain with ""
                            // reaches GetDomain(ITable, "") and passes a null domain to
                            // AlterDomain.
                            if (fieldsubtype.SubtypeCode == -1)
                            {
                                ChangeDomain(table.Name, field.Name, "");
                            }
                            else
                            {
                                // For a real subtype, the empty domain and default, with
                                // domainChange true, set that subtype's default to DBNull and its
                                // domain to null.
                                ChangeSubtypeDomainDefault(table.Name, field.Name, new[] { fieldsubtype.SubtypeCode }, "", "", true, false);
                            }
                            // The model entry is looked up again by table name, field name and
                            // subtype code, and its Domain is set to "". This runs whether or not
                            // the geodatabase call worked, because those calls log failures
                            // instead of throwing.
                            FieldSubtypeRep fs = _db.Tables.First(w => w.Name == table.Name)
                                .Fields.First(w => w.Name == field.Name)
                                .SubtypeProperties.First(w => w.SubtypeCode == fieldsubtype.SubtypeCode);
                            fs.Domain.UpdateValue(true, "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached domain when its Name matches exactly; otherwise it queries the
        /// workspace and caches the result. Unlike GetDomain(ITable, string), it neither treats an
        /// empty name specially nor throws when nothing is found.
        /// </summary>
        private IDomain GetDomain(string domainName)
        {
            if (_lastDomain != null && _lastDomain.Name == domainName)
                return _lastDomain;

            IWorkspaceDomains wsd = (IWorkspaceDomains)_workspace;
            _lastDomain = wsd.get_DomainByName(domainName);
            return _lastDomain;
        }

        protected override void ChangeDomainDescription(string domainName, string description)
        {
            try
            {
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAINDESC_SET, domainName));
                // The domain object is changed in memory first; nothing reaches the geodatabase
                // until AlterDomain writes the whole domain back.
                IDomain domain = GetDomain(domainName);
                domain.Description = description;
                IWorkspaceDomains2 wsd = (IWorkspaceDomains2)_workspace;
                // This path counts no change, unlike the add and delete domain methods.
                wsd.AlterDomain(domain);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DOMAINDESC_SET, domainName, ex.GetExceptionMessage()), null);
            }
        }
        /// <summary>
        /// Updates bounds and description in one AlterDomain call. If the name resolves to a coded
        /// value domain or to null, the is test fails and the method returns silently, with no log
        /// message.
        /// </summary>
        protected override void ChangeRangeDomain(string domainName, double minValue, double maxValue, string domainDesc)
        {
            IDomain domain = GetDomain(domainName);
            if (domain is IRangeDomain)
            {
                IRangeDomain range = (IRangeDomain)domain;
                range.MinValue = minValue;
                range.MaxValue = maxValue;
                domain.Description = domainDesc;
                IWorkspaceDomains2 wsd = (IWorkspaceDomains2)_workspace;
                wsd.AlterDomain(domain);
            }
        }
        /// <summary>
        /// Returns true when the domain is gone. When the workspace reports the domain cannot be
        /// deleted, it logs an error, counts no change and returns false, leaving the decision to
        /// the caller.
        /// </summary>
        protected override bool DeleteDomain(string domainName)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAIN_DELETE, domainName));
            IWorkspaceDomains domainWorkspace = (IWorkspaceDomains)_workspace;
            if (domainWorkspace.get_CanDeleteDomain(domainName))
            {
                domainWorkspace.DeleteDomain(domainName);
                IncrementChangeCount(1);
                return true;
            }
            else
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DOMAIN_DELETE, domainName), null);
                return false;
            }
        }

        /// <summary>
        /// Converts a model string into the typed value ArcObjects expects for a field of type ft.
        /// Example: Integer with "42" gives the int 42, Date with "" gives DBNull.Value, and String
        /// with "" gives "" unchanged.
        /// </summary>
        private object GetObject(esriFieldType ft, string val)
        {
            switch (ft)
            {
                case esriFieldType.esriFieldTypeDouble:
                    // For numeric and date types, empty or null text means no value and becomes
                    // DBNull.Value instead of reaching Convert, which would throw on "".
                    if ((val == "") || (val == null))
                        return DBNull.Value;
                    // Convert uses the current culture, so whether "1.5" or "1,5" parses depends
                    // on the machine; text that does not parse throws to the caller.
                    return Convert.ToDouble(val);
                case esriFieldType.esriFieldTypeSingle:
                    if ((val == "") || (val == null))
                        return DBNull.Value;
                    return Convert.ToSingle(val);
                case esriFieldType.esriFieldTypeString:
                    // Strings pass through untouched, so null stays null and "" stays an empty
                    // string.
                    return val;
                case esriFieldType.esriFieldTypeSmallInteger:
                    if ((val == "") || (val == null))
                        return DBNull.Value;
                    return Convert.ToInt16(val);
                case esriFieldType.esriFieldTypeInteger:
                    if ((val == "") || (val == null))
                        return DBNull.Value;
                    return Convert.ToInt32(val);
                case esriFieldType.esriFieldTypeDate:
                    if ((val == "") || (val == null))
                        return DBNull.Value;
                    return Convert.ToDateTime(val);
                // Any other type, such as GUID, Blob, OID or Geometry, gives null, and callers
                // hand that null straight on; ChangeDefaultValue, for example, passes it to
                // AlterDefaultValue.
                default:
                    return null;
            }
        }

        protected override void AddDomainValue(string domainName, DomainValueRep domainValue)
        {
            try
            {
                // The domain comes from the cache, so adding several codes in a row after
                // AddCodedValueDomain does not query the workspace each time.
                IDomain domain = GetDomain(domainName);
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAINVALUE_ADD, domainValue.Value, domainName));
                // A range domain fails this cast; the InvalidCastException is caught below and
                // logged as a failed value add.
                ICodedValueDomain domainActual = (ICodedValueDomain)domain;
                // The new code is converted with the domain's own field type, so "7" goes into an
                // Integer domain as the int 7, not as text.
                object val = GetObject(domain.FieldType, domainValue.Value);
                domainActual.AddCode(val, domainValue.Description.Value);
                IWorkspaceDomains2 wsd = (IWorkspaceDomains2)_workspace;
                wsd.AlterDomain(domain);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DOMAINVALUE_ADD, domainValue.Value, domainName, ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Converts a default-value string using the type of the existing field, so the same text
        /// can become a double, short, date or string depending on the target.
        /// </summary>
        private object GetDefaultObject(IField field, string defaultValue)
        {
            return GetObject(field.Type, defaultValue);
        }

        /// <summary>
        /// Finds the stored code whose text form equals val's and returns that stored, typed
        /// object. Example: an Integer domain with code 5 and val "5" returns the boxed int 5. Null
        /// or DBNull input is returned as is, and with no match val comes back unchanged.
        /// </summary>
        private object GetDomainObject(ICodedValueDomain domain, object val)
        {
            if (val == null || val == DBNull.Value)
                return val;

            // Null codes are skipped so ToString is never called on them.
            for (int i = 0; i < domain.CodeCount; i++)
            {
                object res = domain.get_Value(i);
                if (res == null || res == DBNull.Value)
                    continue;
                if (res.ToString() == val.ToString())
                    return res;
            }
            return val;
        }

        /// <summary>
        /// Removes one code from a coded value domain; the code arrives as text and is matched to
        /// its stored typed value first.
        /// </summary>
        protected override void DeleteDomainValue(string domainName, string code)
        {
            try
            {
                IDomain domain = GetDomain(domainName);
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_DOMAINVALUE_DELETE, code));
                ICodedValueDomain domainActual = (ICodedValueDomain)domain;
                // DeleteCode needs a value equal to the stored code, so a string code for a
                // numeric domain is swapped for the typed object found by GetDomainObject.
                object val = GetDomainObject(domainActual, code);
                domainActual.DeleteCode(val);
                IWorkspaceDomains2 wsd = (IWorkspaceDomains2)_workspace;
                wsd.AlterDomain(domain);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DOMAINVALUE_DELETE, code, domainName, ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on the three names; anything else, for example "Multipoint"
        /// or "polygon", gives esriGeometryNull.
        /// </summary>
        private esriGeometryType GetShapeType(string shapeType)
        {
            switch (shapeType)
            {
                case ("Polyline"):
                    return esriGeometryType.esriGeometryPolyline;
                case ("Polygon"):
                    return esriGeometryType.esriGeometryPolygon;
                case ("Point"):
                    return esriGeometryType.esriGeometryPoint;
                default:
                    return esriGeometryType.esriGeometryNull;
            }
        }

        /// <summary>
        /// A missing domain, or one that does not support ICodedValueDomain2 such as a range
        /// domain, leaves the method with nothing done.
        /// </summary>
        protected override void SortDomain(string domainName, string sortType)
        {
            IDomain domain = GetDomain(domainName);
            if (domain == null || !(domain is ICodedValueDomain2))
                return;
            ICodedValueDomain2 actualDomain = (ICodedValueDomain2)domain;
            // An empty sort type or "None" in any case leads to neither a sort nor an AlterDomain
            // call.
            if (String.IsNullOrEmpty(sortType) || String.Compare(sortType, "None", true) == 0)
            {
            }
            else 
            {
                // Sort names are compared case-insensitively; a true argument to SortByValue or
                // SortByName sorts descending and false sorts ascending.
                if (String.Compare(sortType, "Code Ascending", true) == 0)
                {
                    actualDomain.SortByValue(false);
                }
                else if (String.Compare(sortType, "Code Descending", true) == 0)
                {
                    actualDomain.SortByValue(true);
                }
                else if (String.Compare(sortType, "Description Ascending", true) == 0)
                {
                    actualDomain.SortByName(false);
                }
                else if (String.Compare(sortType, "Description Descending", true) == 0)
                {
                    actualDomain.SortByName(true);
                }
                // AlterDomain runs for every sort type other than None, including one that matched
                // no branch, in which case the domain is written back unchanged.
                IWorkspaceDomains2 wsd = (IWorkspaceDomains2)_workspace;
                wsd.AlterDomain(domain);
            }
        }

        /// <summary>
        /// Nothing here catches exceptions, so a missing relationship class or a failed delete
        /// reaches the caller.
        /// </summary>
        protected override void DeleteRelationshipClass(string name)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_REL_DELETE, name));
            IRelationshipClass rel = ((IFeatureWorkspace)_workspace).OpenRelationshipClass(name);
            IDataset dsRel = (IDataset)rel;
            dsRel.Delete();
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Creates a feature dataset whose spatial reference is rebuilt from the model's stored
        /// ESRI string. Errors are logged rather than thrown.
        /// </summary>
        protected override void CreateFeatureDataset(FeatureDatasetRep fds)
        {
            try
            {
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FDS_ADD, fds.Name));
                // The model's spatial reference is matched by exact name against the dataset's
                // SpatialReference value.
                SpatialReferenceRep sr = _db.SpatialReferences.FirstOrDefault(w => w.Name == fds.SpatialReference.Value);
                if (sr == null)
                {
                    logger.AddError(String.Format(Properties.Resources.ERR_U_SPATREF, fds.Name), null);
                }
                ISpatialReferenceFactory srf = new SpatialReferenceEnvironment();
                ISpatialReference spatRef = null;
                int status;
                // The stored text in SRInfo is parsed into a spatial reference object; the status
                // output is read into a local and not used.
                srf.CreateESRISpatialReference(sr.SRInfo.Value, out spatRef, out status);
                // Caching the new dataset lets the tables created next into it skip
                // OpenFeatureDataset.
                _lastFDS = ((IFeatureWorkspace)_workspace).CreateFeatureDataset(fds.Name, spatRef);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FDS_ADD, fds.Name, ex.GetExceptionMessage()), ex);
            }
            // This call sits after the try/catch, so the count goes up whether creation succeeded
            // or was logged as failed.
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Single-entry cache like GetTable. An OpenFeatureDataset failure propagates to the
        /// caller; CreateFeatureClass wraps it in its own message.
        /// </summary>
        private IFeatureDataset GetFeatureDataset(string name)
        {
            if (_lastFDS != null && Utils.UnqualifyName((IDataset)_lastFDS) == name)
                return _lastFDS;

            _lastFDS = ((IFeatureWorkspace)_workspace).OpenFeatureDataset(name);
            return _lastFDS;
        }

        /// <summary>
        /// Builds one new field from a model field and appends it to a field collection that a new
        /// table or feature class will be created with.
        /// </summary>
        private void AddFieldToNewCollection(IFields fields, FieldRep fieldRep)
        {
            IField field = new FieldClass();
            IFieldEdit fieldEdit = (IFieldEdit)field;
            fieldEdit.Name = fieldRep.Name;
            esriFieldType ft = GetFieldType(fieldRep.Type.Value);
            // Length is applied only to text fields; other types keep the default.
            if (ft == esriFieldType.esriFieldTypeString)
                fieldEdit.Length = fieldRep.Length.Value;

            // The type must be set before GetDefaultObject below, which reads field.Type to
            // convert the default value.
            fieldEdit.Type = ft;
            fieldEdit.AliasName = fieldRep.Alias.Value;
            fieldEdit.IsNullable = fieldRep.AllowNulls.Value;
            // The entry with subtype code -1 carries the field-level domain and default;
            // subtype-specific values are left for ChangeSubtypeDomainDefault.
            FieldSubtypeRep defSubtypeRep = fieldRep.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1);
            if (!String.IsNullOrEmpty(defSubtypeRep.Domain.Value))
            {
                // Domain lookup goes through the cache, so a domain created earlier in the same
                // run is found without a workspace query.
                IDomain dom = GetDomain(defSubtypeRep.Domain.Value);
                fieldEdit.Domain = dom;
            }
            if (!String.IsNullOrEmpty(defSubtypeRep.DefaultValue.Value))
            {
                // Example: a Double field with default "2.5" stores the double 2.5. An empty
                // default is skipped by the test above, so no DBNull is written.
                object objDefault = GetDefaultObject(field, defSubtypeRep.DefaultValue.Value);
                fieldEdit.DefaultValue = objDefault;
            }
            ((IFieldsEdit)fields).AddField(field);
        }

        /// <summary>
        /// Adds model fields to a collection that FieldChecker has already validated, so these
        /// fields are not checked by it. Required and deleted model fields are skipped, and fields
        /// that RequiredField flags are added only when they are GlobalID fields.
        /// </summary>
        private void AddFieldsToNewTable(TableRep tableRep, IFields fields)
        {
            foreach (FieldRep fieldRep in tableRep.Fields)
            {
                if (!fieldRep.IsRequired && !fieldRep.IsDeletedAnyWay)
                {
                    if (!RequiredField(fieldRep))
                    {
                        AddFieldToNewCollection(fields, fieldRep);
                    }
                    else
                    {
                        //When Adding a featureclass with fields other than OBJECTID/FID/SHAPE, we need to add existing required fields other than OBJECTID/FID/SHAPE
                        if (IsGlobalID(fieldRep.Type.Value))
                            AddFieldToNewCollection(fields, fieldRep);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a simple feature class from the model, either at the workspace root or inside
        /// its feature dataset, and returns it as an ITable.
        /// </summary>
        private ITable CreateFeatureClass(TableRep tableRep)
        {
            // An empty name returns null without creating anything; CreateTable then stores that
            // null in _lastTable.
            if (tableRep.Name == "")
                return null;
            IWorkspace2 ws = (IWorkspace2)_workspace;
            UID oid = new UIDClass();
            // This UID gives plain features; the table path in CreateTable uses the object UID
            // instead.
            oid.Value = "esriGeoDatabase.Feature";
            IObjectClassDescription objDesc = new FeatureClassDescription();
            // The class description's required fields are the starting point, and they include
            // exactly one geometry field, which the loop below edits.
            IFields flds = objDesc.RequiredFields; 
            IFieldsEdit fieldsEdit = (IFieldsEdit)flds;
            string defaultShapeField = "";
            ISpatialReference sr = null;
            // A feature dataset takes priority over the model's own spatial reference: a class
            // inside a dataset always takes the dataset's spatial reference.
            if (tableRep.FeatureDataset.Value != "")
            {
                IFeatureDataset sc = null;
                try
                {
                    sc = GetFeatureDataset(tableRep.FeatureDataset.Value);
                }
                catch (Exception ex)
                {
                    // The original exception is replaced by one naming the dataset, and it is
                    // thrown out of the method.
                    throw new Exception(String.Format("Feature Dataset {0} does not exist. Cannot continue", tableRep.FeatureDataset));
                }
                sr = ((IGeoDataset)sc).SpatialReference;
            }
            else if (!String.IsNullOrEmpty(tableRep.SpatialReference.Value))
            {
                SpatialReferenceRep srep = _db.SpatialReferences.FirstOrDefault(w => w.Name == tableRep.SpatialReference.Value);
                if (srep == null)
                {
                    logger.AddError(String.Format(Properties.Resources.ERR_U_SPATREF, tableRep.Name), null);
                }
                ISpatialReferenceFactory srf = new SpatialReferenceEnvironment();
                ISpatialReference spatRef = null;
                // A model spatial reference named "UNKNOWN", after trimming and ignoring case,
                // gives an unknown coordinate system instead of one built from the ESRI string. A
                // missing one leaves the class without a spatial reference.
                if (srep != null && srep.Name.ToUpper().Trim() == "UNKNOWN")
                {
                    spatRef = new UnknownCoordinateSystem();
                }
                else if (srep != null)
                {
                    int status;
                    srf.CreateESRISpatialReference(srep.SRInfo.Value, out spatRef, out status);
                }
                sr = spatRef;
            }
            // Finds the geometry field, records its name for the shapeFieldName argument of
            // CreateFeatureClass, and edits its geometry definition in place.
            for (int j = 0; j < flds.FieldCount; j++)
            {
                if (flds.get_Field(j).Type == esriFieldType.esriFieldTypeGeometry)
                {
                    defaultShapeField = flds.get_Field(j).Name;
                    IFieldEdit fld = (IFieldEdit)flds.get_Field(j);
                    IGeometryDefEdit gdefEdit = (IGeometryDefEdit)fld.GeometryDef;
                    // Geometry type, M and Z support come from the model; an unrecognised geometry
                    // type name becomes esriGeometryNull via GetShapeType.
                    gdefEdit.GeometryType = GetShapeType(tableRep.GeometryType.Value);
                    gdefEdit.HasM = tableRep.MValues.Value;
                    gdefEdit.HasZ = tableRep.ZValues.Value;
                    // With no spatial reference found, the geometry definition keeps whatever the
                    // description gave it.
                    if (sr != null)
                        gdefEdit.SpatialReference = sr;
                }
            }
            IFieldChecker fieldChecker = new FieldChecker();
            IEnumFieldError enumFieldError = null;
            IFields validatedFields = null;
            fieldChecker.ValidateWorkspace = (IWorkspace)ws;
            // Validate checks the required fields against the workspace's naming rules and returns
            // a corrected copy; the reported errors are not inspected, and only validatedFields is
            // used from here on.
            fieldChecker.Validate(flds, out enumFieldError, out validatedFields);
            this.AddFieldsToNewTable(tableRep, validatedFields);
            IFeatureClass created = null;
            // An empty dataset name creates the class at the workspace root; both paths use the
            // "DEFAULTS" configuration keyword and no class extension.
            if (tableRep.FeatureDataset.Value == "")
            {
                created = ((IFeatureWorkspace)_workspace).CreateFeatureClass(tableRep.Name, validatedFields, oid, null, esriFeatureType.esriFTSimple, defaultShapeField, "DEFAULTS");
            }
            else
            {
                IFeatureDataset fds = null;
                try
                {
                    fds = GetFeatureDataset(tableRep.FeatureDataset.Value);
                }
                catch (Exception ex)
                {
                    // The dataset is opened again here; this is usually a cache hit on _lastFDS
                    // from the lookup above.
                    throw new Exception(String.Format("Feature Dataset {0} does not exist. Cannot continue", tableRep.FeatureDataset));
                }                
                created = fds.CreateFeatureClass(tableRep.Name, validatedFields, oid, null, esriFeatureType.esriFTSimple, defaultShapeField, "DEFAULTS");
            }
            // The alias is applied only after the class exists; it is not part of the create call.
            IClassSchemaEdit schemaEdit = (IClassSchemaEdit)created;
            schemaEdit.AlterAliasName(tableRep.Alias.Value);
            IncrementChangeCount(1);
            return (ITable)created;
        }

        /// <summary>
        /// Creates a feature class, object class or table from the model and caches the result in
        /// _lastTable.
        /// </summary>
        protected override void CreateTable(TableRep tableRep)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_TABLE_ADD, tableRep.Name), tableRep);
            // Type names are exact and case-sensitive: "Feature Class" goes to CreateFeatureClass,
            // and any name other than "Object Class" or "Table" throws.
            if (tableRep.Type.Value == "Feature Class")
            {
                _lastTable = CreateFeatureClass(tableRep);
                return;
            }
            if (tableRep.Type.Value != "Object Class" && tableRep.Type.Value != "Table")
                throw new Exception("Unable to create table of type " + tableRep.Type);
            UID oid = new UIDClass();
            // Object classes and tables share the object UID and the ObjectClassDescription
            // required fields; the two type names are created the same way.
            oid.Value = "esriGeoDatabase.Object";
            ITable table;
            IObjectClassDescription objDesc = new ObjectClassDescription();
            IFields flds = objDesc.RequiredFields;
            IFieldsEdit fieldsEdit = (IFieldsEdit)flds;
            IFieldChecker fieldChecker = new FieldChecker();
            IEnumFieldError enumFieldError = null;
            IFields validatedFields = null;
            fieldChecker.ValidateWorkspace = _workspace;
            fieldChecker.Validate(flds, out enumFieldError, out validatedFields);
            this.AddFieldsToNewTable(tableRep, validatedFields);
            // When the model has a field typed OBJECT ID (compared case-insensitively), the
            // validated OID field is renamed and given that field's alias, so the table uses the
            // model's OID name instead of the description's default.
            FieldRep rep = tableRep.Fields.FirstOrDefault(w => w.Type.Value.ToUpper() == "OBJECT ID");
            if (rep != null)
            {
                for (int k = 0; k < validatedFields.FieldCount; k++)
                {
                    if (validatedFields.get_Field(k).Type == esriFieldType.esriFieldTypeOID)
                    {
                        IFieldEdit oidFieldEdit = (IFieldEdit)validatedFields.get_Field(k);
                        oidFieldEdit.Name = rep.Name;
                        oidFieldEdit.AliasName = rep.Alias.Value;
                    }
                }
            }
            // No configuration keyword and no extension are passed for tables.
            table = ((IFeatureWorkspace)_workspace).CreateTable(tableRep.Name, validatedFields, oid, null, "");
            // The private overload is used here, so setting the alias adds no log line or count of
            // its own; the single count below covers the whole creation.
            ChangeTableAlias(table, tableRep.Alias.Value);
            IncrementChangeCount(1);
            _lastTable = table;
        }

        /// <summary>
        /// Adds an editor-tracking field whose type and length come straight from an
        /// EditorTrackingField instead of a model type name; nullability is left at the FieldClass
        /// default.
        /// </summary>
        protected override void CreateEditorTrackingField(string tableName, EditorTrackingField props)
        {
            ITable table = GetTable(tableName);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_EDITTRACFIELD_ADD, props.Name, ((IDataset)table).Name));
            IField newField = new FieldClass();
            IFieldEdit newFieldEdit = (IFieldEdit)newField;
            newFieldEdit.Name = props.Name;
            // Length is set only for text fields, as in AddField.
            if (props.Type == esriFieldType.esriFieldTypeString)
                newFieldEdit.Length = props.Length;
            newFieldEdit.Type = props.Type;
            newFieldEdit.AliasName = props.Alias;
            table.AddField(newField);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Points the class's editor-tracking properties at the four field names in settings and
        /// records times as UTC. Failures are logged, and no change is counted on success.
        /// </summary>
        protected override void EnableEditorTracking(string tableName, GDMSettings settings)
        {
            try
            {
                ITable table = GetTable(tableName);
                IClassSchemaEdit4 editor = (IClassSchemaEdit4)table;
                editor.CreatedAtFieldName = settings.CreateDateField;
                editor.CreatorFieldName = settings.CreatorField;
                editor.EditedAtFieldName = settings.EditDateField;
                editor.EditorFieldName = settings.EditorField;
                editor.IsTimeInUTC = true;
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_ET_UNABLETOENABLE, tableName, ex.GetExceptionMessage()), ex);
            }
        }

        /// <summary>
        /// Opens the table (through the cache) and treats it as a geodatabase table only if it has
        /// an OID and supports schema locks; a table that cannot be opened throws.
        /// </summary>
        protected override bool IsGDBTable(TableRep tableRep)
        {
            ITable table = GetTable(tableRep.Name);
            return table.HasOID && (table is ISchemaLock);
        }

        /// <summary>
        /// Moves a table by adding it to the target container: the workspace itself when newFDS is
        /// empty, otherwise the named feature dataset. oldFDS is used only in the log text, and no
        /// change is counted.
        /// </summary>
        protected override bool ChangeFeatureDataset(string tableName, string oldFDS, string newFDS)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_TABLEFDS_MOVE, tableName, oldFDS, newFDS));
            try
            {
                ITable table = GetTable(tableName);
                if (String.IsNullOrEmpty(newFDS))
                {
                    IDatasetContainer container = (IDatasetContainer)_workspace;
                    container.AddDataset((IDataset)table);
                }
                else
                {
                    IFeatureDataset fds = GetFeatureDataset(newFDS);
                    IDatasetContainer container = (IDatasetContainer)fds;
                    container.AddDataset((IDataset)table);
                }
                return true;
            }
            catch (Exception x)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_TABLE_MOVE), x);
                return false;
            }
        }

        /// <summary>
        /// Exact strings only; any other text, such as "1-m", throws, and CreateRelationshipClass
        /// catches and logs that.
        /// </summary>
        private esriRelCardinality GetCardinality(string card)
        {
            switch (card)
            {
                case ("1-1"):
                    return esriRelCardinality.esriRelCardinalityOneToOne;
                case ("1-M"):
                    return esriRelCardinality.esriRelCardinalityOneToMany;
                case ("M-M"):
                    return esriRelCardinality.esriRelCardinalityManyToMany;
                default:
                    throw new Exception("Unknown Cardinality");
            }
        }

        /// <summary>
        /// Same scheme as GetCardinality: exact names, and anything else throws.
        /// </summary>
        private esriRelNotification GetNotificationType(string relNotif)
        {
            switch (relNotif)
            {
                case ("None"):
                    return esriRelNotification.esriRelNotificationNone;
                case ("Forward"):
                    return esriRelNotification.esriRelNotificationForward;
                case ("Both"):
                    return esriRelNotification.esriRelNotificationBoth;
                case ("Backward"):
                    return esriRelNotification.esriRelNotificationBackward;
                default:
                    throw new Exception("Unknown notification type");
            }
        }

        /// <summary>
        /// Add a new Relationship Class to Geodatabase
        /// </summary>
        protected override void CreateRelationshipClass(RelationshipClassRep relClassRep)
        {
            // Creates a non-attributed relationship class at the workspace root or inside a
            // feature dataset. Both branches pass identical arguments and differ only in the
            // container.
            try
            {
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_REL_ADD, relClassRep.Name));
                // Origin and destination are fetched one after the other through the single-entry
                // cache, so the destination lookup replaces the origin in _lastTable.
                ITable originTable = GetTable(relClassRep.OriginTable.Value);
                ITable destTable = GetTable(relClassRep.DestinationTable.Value);
                esriRelCardinality cardinality = GetCardinality(relClassRep.Cardinality.Value);
                esriRelNotification notify = GetNotificationType(relClassRep.MessageDirection.Value);
                // Composite is decided case-insensitively; any other value, including "Simple",
                // gives a simple relationship.
                bool isComposite = relClassRep.RelationshipType.Value.ToUpper() == "COMPOSITE";
                if (relClassRep.FeatureDataset.Value == "")
                {
                    // The arguments give no attribute fields and no attribution, the origin
                    // primary key and the origin foreign key, and empty destination keys.
                    IRelationshipClass rel = ((IFeatureWorkspace)_workspace).CreateRelationshipClass
                        (relClassRep.Name,
                        (IObjectClass)originTable,
                        (IObjectClass)destTable,
                        relClassRep.ForwardPathLabel.Value,
                        relClassRep.BackwardPathLabel.Value,
                        cardinality,
                        notify,
                        isComposite,
                        false,
                        null,
                        relClassRep.OriginPrimaryKey.Value,
                        "",
                        relClassRep.OriginForeignKey.Value,
                        "");
                }
                else
                {
                    IFeatureDataset fds = GetFeatureDataset(relClassRep.FeatureDataset.Value);
                    IRelationshipClassContainer rcc = (IRelationshipClassContainer)fds;
                    IRelationshipClass rel = rcc.CreateRelationshipClass
                            (relClassRep.Name,
                            (IObjectClass)originTable,
                            (IObjectClass)destTable,
                            relClassRep.ForwardPathLabel.Value,
                            relClassRep.BackwardPathLabel.Value,
                            cardinality,
                            notify,
                            isComposite,
                            false,
                            null,
                            relClassRep.OriginPrimaryKey.Value,
                            "",
                            relClassRep.OriginForeignKey.Value,
                            "");
                }
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_REL_ADD, relClassRep.Name, ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Sets the alias without logging or counting; callers do that themselves.
        /// </summary>
        private void ChangeTableAlias(ITable table, string alias)
        {
            IClassSchemaEdit schemaEdit3 = (IClassSchemaEdit)table;
            schemaEdit3.AlterAliasName(alias);
        }

        /// <summary>
        /// Public path for changing an alias: it opens the table, logs and counts, and turns
        /// exceptions into a logged error.
        /// </summary>
        protected override void ChangeTableAlias(string tableName, string alias)
        {
            try
            {
                ITable table = GetTable(tableName);
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_TABLEALIAS_SET, ((IDataset)table).Name));
                ChangeTableAlias(table, alias);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_TABLEALIAS_SET, tableName, ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Wraps the private overload and logs failures, so a failed global ID add does not stop
        /// the caller.
        /// </summary>
        protected override void AddGlobalIDField(string tableName, string globalidFieldName)
        {
            try
            {
                ITable table = GetTable(tableName);
                AddGlobalIDField(table, globalidFieldName);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_GLOBALID_ADD, tableName, ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Rethrows instead of logging, so CreateAnnotationFC sees the failure; the count goes up
        /// only when AddGlobalID succeeds.
        /// </summary>
        private void AddGlobalIDField(ITable table, string globalidFieldName)
        {
            try
            {
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_GLOBALID_ADD, ((IDataset)table).Name));
                IClassSchemaEdit3 schemaEdit3 = (IClassSchemaEdit3)table;
                schemaEdit3.AddGlobalID(globalidFieldName);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Add a new field to table in gdb
        /// </summary>
        /// <param name="tableName">Table Name</param>
        /// <param name="props">FieldRep object</param>
        protected override void AddField(string tableName, FieldRep props)
        {
            try
            {
                ITable table = GetTable(tableName);
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELD_ADD, props.Name, ((IDataset)table).Name));
                IField newField = new FieldClass();
                IFieldEdit newFieldEdit = (IFieldEdit)newField;
                newFieldEdit.Name = props.Name;
                // Uses the base GetFieldType mapping, unlike CreateField, and sets no precision or
                // scale.
                esriFieldType ft = GetFieldType(props.Type.Value);
                if (ft == esriFieldType.esriFieldTypeString)
                    newFieldEdit.Length = props.Length.Value;
                newFieldEdit.Type = ft;
                newFieldEdit.AliasName = props.Alias.Value;
                // The new field gets no domain or default here; those are applied through
                // ChangeDomain and ChangeDefaultValue.
                newFieldEdit.IsNullable = props.AllowNulls.Value;
                table.AddField(newField);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FIELD_ADD, props.Name, ex.GetExceptionMessage()), ex);
            }
        }

        /// <summary>
        /// A missing field makes FindField return -1, get_Field(-1) then throws, and the exception
        /// is logged below.
        /// </summary>
        protected override void DeleteField(string tableName, string fieldName)
        {
            try
            {
                ITable table = GetTable(tableName);
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELD_DELETE, fieldName, ((IDataset)table).Name));
                IField delField = table.Fields.get_Field(table.Fields.FindField(fieldName));
                table.DeleteField(delField);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FIELD_DELETE, fieldName, ex.GetExceptionMessage()), ex);
            }
        }

        /// <summary>
        /// Tries to take an exclusive schema lock, asking the user through a modal dialog whether
        /// to retry each time the lock fails. alreadyLocked is set only when the lock was obtained.
        /// </summary>
        protected override void GetSchemaLock(string tableName, ref bool alreadyLocked)
        {
            // A lock already recorded by the caller is not requested again.
            if (alreadyLocked)
                return;
            ITable table = GetTable(tableName);
            ISchemaLock sch = (ISchemaLock)table;
            // The loop ends only when the lock succeeds or the user answers No, so it blocks until
            // someone responds.
            bool retry = true;
            while (retry)
            {
                try
                {
                    sch.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
                    retry = false;
                }
                catch (Exception ex)
                {
                    if (MessageBox.Show("The table " + ((IDataset)table).Name + " is locked. Do you want to retry?", "Table Locked", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        retry = true;
                    }
                    else
                    {
                        // Answering No returns with alreadyLocked still false, which tells the
                        // caller the lock was not taken.
                        retry = false;
                        return;
                    }
                }
            }
            alreadyLocked = true;
        }

        /// <summary>
        /// Adds a field named name with the type, length, precision, scale, alias and nullability
        /// of props; it is used for the temporary and the final column in RecreateField.
        /// </summary>
        private void CreateField(ITable table, FieldRep props, string name, bool overwrite)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELD_ADD, props.Name, ((IDataset)table).Name));
            // With overwrite true, a field of that name found at any index above 0 is reused, so
            // no second temporary column is added.
            if (table.Fields.FindField(name) > 0 & overwrite)
                return;
            IField newField = new FieldClass();
            IFieldEdit newFieldEdit = (IFieldEdit)newField;
            newFieldEdit.Name = name;
            // Type names go through GetCopyFieldType, so an unsupported model type throws here,
            // before any field is added.
            esriFieldType ft = GetCopyFieldType(props.Type.Value);
            if (ft == esriFieldType.esriFieldTypeString)
                newFieldEdit.Length = props.Length.Value;
            int prec, sc;
            // Precision and scale are applied only when Utils.GetPrecisionScale reports success
            // for the stored text and type.
            if (Utils.GetPrecisionScale(props.PrecisionScale.Value, props.Type.Value, out prec, out sc))
            {
                newFieldEdit.Precision = prec;
                newFieldEdit.Scale = sc;
            }
            newFieldEdit.Type = ft;
            newFieldEdit.AliasName = props.Alias.Value;
            newFieldEdit.IsNullable = props.AllowNulls.Value;
            table.AddField(newField);
        }

        /// <summary>
        /// Copies every row's value from one column to another with one unfiltered SQL UPDATE
        /// against the given table name. Column and table names are inserted as they are, without
        /// quoting.
        /// </summary>
        private void CopyValuesSQL(ITable table, string actualTableName, string fromName, string toName)
        {
            IWorkspace ws = ((IDataset)table).Workspace;
            string exec = String.Format("UPDATE {0} set {1} = {2}", actualTableName, toName, fromName);
            ws.ExecuteSQL(exec);
        }
        /// <summary>
        /// Same copy, but the table name comes from GDBUtils.GetDatasetSqlName for the dataset.
        /// </summary>
        private void CopyValuesSQL(ITable table, string fromName, string toName)
        {
            IWorkspace ws = ((IDataset)table).Workspace;
            string exec = String.Format("UPDATE {0} set {1} = {2}", GDBUtils.GetDatasetSqlName((IDataset)table), toName, fromName);
            ws.ExecuteSQL(exec);
        }

        /// <summary>
        /// Unlike the override, this version neither logs nor catches, so a missing field throws to
        /// RecreateField.
        /// </summary>
        private void DeleteField(ITable table, string fieldName)
        {
            IField field = table.Fields.get_Field(table.Fields.FindField(fieldName));
            table.DeleteField(field);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Changes a field's definition by dropping and re-adding it, and keeps its data where
        /// possible through a temporary column. The order is: create the temporary column, copy
        /// into it, drop the original, create the new field, copy back, then drop the temporary
        /// column.
        /// </summary>
        protected override void RecreateField(string tableName, string fieldName, FieldRep newProps)
        {
            try
            {
                ITable table = GetTable(tableName);
                // A null result means the field is absent; an error is logged and nothing changes.
                IField field = AOExtensions.GetField(table, fieldName);
                if (field == null)
                {
                    logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                    return;
                }
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELD_RECREATE, newProps.Name, ((IDataset)table).Name));
                // Example: "STATUS" gives "STATUS_temp". A 26-character name would give 31
                // characters, so its first 25 characters plus "_temp" are used, making exactly 30.
                string tempName = newProps.Name + "_temp";
                if (tempName.Length > 30)
                {
                    tempName = newProps.Name.Substring(0, 25) + "_temp";
                }
                IObjectClassInfo2 tblInfo = (IObjectClassInfo2)table;
                bool needCopy = true;
                // When SQLUtils.GetATableName returns a name, every copy below also runs against
                // that name.
                string actualTableName = SQLUtils.GetATableName(table);
                // GUID fields are dropped through the logging override and recreated below without
                // copying, so their values are not kept.
                if (field.Type == esriFieldType.esriFieldTypeGUID)
                {
                    DeleteField(tableName, field.Name);
                    needCopy = false;
                }
                else
                {
                    esriFieldType newType = GetCopyFieldType(newProps.Type.Value);
                    // Values are copied only when both types are Blob or neither is. Text to Long
                    // Integer copies, Text to Blob or Blob to Text does not, and those values are
                    // lost.
                    needCopy = ((newType != esriFieldType.esriFieldTypeBlob && field.Type != esriFieldType.esriFieldTypeBlob) || (newType == esriFieldType.esriFieldTypeBlob && field.Type == esriFieldType.esriFieldTypeBlob));

                    if (needCopy)
                    {
                        // The temporary column already has the new type, so the type conversion
                        // happens inside the SQL copy into it.
                        this.CreateField(table, newProps, tempName, true);
                        try
                        {
                            // The copy reads from the column named newProps.Name and writes to the
                            // temporary column.
                            CopyValuesSQL(table, newProps.Name, tempName);
                            if (!String.IsNullOrEmpty(actualTableName))
                            {
                                CopyValuesSQL(table, actualTableName, newProps.Name, tempName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If copying into the temporary column fails, it is dropped and the
                            // method returns before the original column is deleted, so the table
                            // keeps its old field.
                            logger.AddError(String.Format(Properties.Resources.ERR_U_FIELD_RECREATE, newProps.Name, ((IDataset)table).Name, ex.GetExceptionMessage()), ex);
                            DeleteField(table, tempName);
                            return;
                        }
                    }
                    // The original column is dropped only after its values are safe in the
                    // temporary column, or when no copy is needed.
                    DeleteField(table, newProps.Name);
                }
                // The final field is created with overwrite false, so it is always added.
                CreateField(table, newProps, newProps.Name, false);
                if (needCopy)
                {
                    // Copying back from the temporary column fills the new field; the temporary
                    // column is then dropped.
                    CopyValuesSQL(table, tempName, newProps.Name);
                    if (!String.IsNullOrEmpty(actualTableName))
                    {
                        CopyValuesSQL(table, actualTableName, tempName, newProps.Name);
                    }
                    DeleteField(table, tempName);
                }

            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FIELD_RECREATE, newProps.Name, tableName, ex.GetExceptionMessage()), ex);
            }
        }

        /// <summary>
        /// Changes the subtype field directly, with no log message and no change count.
        /// </summary>
        protected override void SetSubtypeFieldName(string tableName, string fieldName)
        {
            ITable table = GetTable(tableName);
            ISubtypes subtypes = (ISubtypes)table;
            subtypes.SubtypeFieldName = fieldName;
        }

        /// <summary>
        /// Adds a subtype and then clears, for that subtype, the default and the domain of every
        /// editable field.
        /// </summary>
        protected override void AddSubtype(string tableName, int subtypeCode, string description)
        {
            ITable table = GetTable(tableName);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_SUBTYPE_ADD, subtypeCode, ((IDataset)table).Name));
            ISubtypes subtypes = (ISubtypes)table;
            subtypes.AddSubtype(subtypeCode, description);
            // A field that cannot be reset is only logged at debug level, so the loop goes on to
            // the remaining fields.
            for (int i = 0; i < table.Fields.FieldCount; i++)
            {
                try
                {
                    IField fld = table.Fields.get_Field(i);
                    if (fld.Editable)
                    {
                        // The default is cleared first; the domain is cleared only when one is
                        // set, which avoids a set_Domain call on fields without one.
                        subtypes.set_DefaultValue(subtypeCode, table.Fields.get_Field(i).Name, DBNull.Value);
                        if (subtypes.get_Domain(subtypeCode, table.Fields.get_Field(i).Name) != null)
                            subtypes.set_Domain(subtypeCode, table.Fields.get_Field(i).Name, null);
                    }
                }
                catch (Exception ex) { logger.AddDebug("Unable to unset default value or domain: " + ex.Message); }
            }
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Removes the subtype by code; nothing here catches a failure.
        /// </summary>
        protected override void DeleteSubtype(string tableName, int subtypeCode)
        {
            ITable table = GetTable(tableName);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_SUBTYPE_DELETE, subtypeCode, ((IDataset)table).Name));
            ISubtypes subtypes = (ISubtypes)table;
            subtypes.DeleteSubtype(subtypeCode);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Uses field.Name from the table rather than fieldName, so the alias change uses the
        /// geodatabase's own spelling of the name.
        /// </summary>
        protected override void ChangeFieldAlias(string tableName, string fieldName, string newAlias)
        {
            ITable table = GetTable(tableName);
            IField field = AOExtensions.GetField(table, fieldName);
            if (field == null)
            {
                logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                return;
            }
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELDALIAS_SET, field.Name, newAlias, ((IDataset)table).Name));
            IClassSchemaEdit4 schemaEdit = (IClassSchemaEdit4)table;
            schemaEdit.AlterFieldAliasName(field.Name, newAlias);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// The description is changed by deleting the subtype and adding it again under the same
        /// code; the Subtypes enumeration read first is not used afterwards.
        /// </summary>
        protected override void ChangeSubtypeDescription(string tableName, int subtypeCode, string description)
        {
            ITable table = GetTable(tableName);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_SUBTYPE_UPDATE, subtypeCode, ((IDataset)table).Name));
            ISubtypes subtypes = (ISubtypes)table;
            IEnumSubtype enumSubtype = subtypes.Subtypes;
            subtypes.DeleteSubtype(subtypeCode);
            subtypes.AddSubtype(subtypeCode, description);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// An empty name gives null, which downstream clears a domain assignment. A name the
        /// workspace does not know throws, so a typo is not treated as a request to remove the
        /// domain.
        /// </summary>
        private IDomain GetDomain(ITable table, string domainName)
        {
            if (String.IsNullOrEmpty(domainName))
                return null;
            IWorkspace ws = ((IDataset)table).Workspace;
            IWorkspaceDomains wsd = (IWorkspaceDomains)ws;
            IDomain domain = wsd.get_DomainByName(domainName);
            if (domain == null)
                throw new Exception("Domain " + domainName + " does not exist");
            return domain;
        }

        /// <summary>
        /// Sets domain and default for each listed subtype. Code -1 goes to the field-level
        /// methods, and the other codes go through ISubtypes on the same table.
        /// </summary>
        protected override void ChangeSubtypeDomainDefault(string tableName, string fieldName, IEnumerable<int> subtypes, string domainName, string defaultVal, bool domainChange, bool defaultChange)
        {
            try
            {
                ITable table = GetTable(tableName);
                IField field = AOExtensions.GetField(table, fieldName);
                if (field == null)
                {
                    logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                    return;
                }
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELDDOMAINSUBTYPE_SET,
                    field.Name,
                    domainName,
                    ((IDataset)table).Name,
                    subtypes.ShowString()));
                ISubtypes subs = (ISubtypes)table;
                // The requested domain is resolved once, before the loop; an unknown name throws
                // here and is logged by the catch below.
                IDomain reqDomain = GetDomain(table, domainName);
                foreach (int subtype in subtypes)
                {
                    if (subtype == -1)
                    {
                        // The field-level case delegates to ChangeDomain and ChangeDefaultValue,
                        // each of which logs and counts on its own.
                        ChangeDomain(tableName, fieldName, domainName);
                        ChangeDefaultValue(tableName, fieldName, defaultVal);
                    }
                    else
                    {
                        // When the subtype has no domain and none is requested, there is nothing
                        // to change and the subtype is skipped.
                        if (subs.get_Domain(subtype, field.Name) == null &&
                            reqDomain == null)
                        {
                            continue;
                        }
                        // The default is cleared before the domain is swapped and then set again,
                        // so the old default is never left in place with the new domain. An empty
                        // default ends as DBNull.
                        if (defaultVal == "")
                        {
                            subs.set_DefaultValue(subtype, field.Name, System.DBNull.Value);
                            subs.set_Domain(subtype, field.Name, reqDomain);
                            subs.set_DefaultValue(subtype, field.Name, System.DBNull.Value);
                        }
                        else
                        {
                            // Example: an Integer field with default "4" sets the int 4 after the
                            // domain change. A value that does not convert throws, and the catch
                            // logs it for the whole call.
                            object defVal = GetDefaultObject(field, defaultVal);
                            subs.set_DefaultValue(subtype, field.Name, System.DBNull.Value);
                            subs.set_Domain(subtype, field.Name, reqDomain);
                            subs.set_DefaultValue(subtype, field.Name, defVal);
                        }
                    }
                }
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FIELDDOMAINSUBTYPE_SET, 
                    fieldName, 
                    domainName, 
                    tableName, 
                    subtypes.ShowString(),
                    ex.GetExceptionMessage()), ex);
            }
        }
        /// <summary>
        /// Sets the same default on each listed subtype; code -1 means the field-level default.
        /// </summary>
        protected override void ChangeSubtypeDefaultValue(string tableName, string fieldName, IEnumerable<int> subtypes, string defaultValue)
        {
            try
            {
                ITable table = GetTable(tableName);
                IField field = AOExtensions.GetField(table, fieldName);
                if (field == null)
                {
                    logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                    return;
                }
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_DEFVALSUBTYPE_SET,
                    field.Name,
                    defaultValue,
                    ((IDataset)table).Name,
                    subtypes.ShowString()));
                ISubtypes subs = (ISubtypes)table;
                // The value is converted once from the field's type and reused for every subtype.
                // Empty text for a numeric field becomes DBNull, which is not null, so the skip
                // below does not apply to it.
                object defaultVal = GetDefaultObject(field, defaultValue);
                foreach (int subtype in subtypes)
                {
                    if (subtype == -1)
                    {
                        // The field-level path receives the raw string and converts it itself.
                        ChangeDefaultValue(tableName, fieldName, defaultValue);
                    }
                    else
                    {
                        // Skipped only when both the current and the new default are null, for
                        // example a GUID field without a default.
                        if (subs.get_DefaultValue(subtype, field.Name) == null &&
                            defaultVal == null)
                        {
                            continue;
                        }
                        subs.set_DefaultValue(subtype, field.Name, defaultVal);
                    }
                }
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DEFVALSUBTYPE_SET, 
                    fieldName, 
                    defaultValue, 
                    tableName,
                    subtypes.ShowString(),
                    ex.GetExceptionMessage()), ex);
            }
        }

        /// <summary>
        /// Assigns domainName to the field at class level; an empty name passes a null domain
        /// through AlterDomain, which RemoveDomainReferences relies on to detach domains.
        /// </summary>
        protected override void ChangeDomain(string tableName, string fieldName, string domainName)
        {
            try
            {
                ITable table = GetTable(tableName);
                IField field = AOExtensions.GetField(table, fieldName);
                if (field == null)
                {
                    logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                    return;
                }
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_FIELDDOMAIN_SET, field.Name, domainName, ((IDataset)table).Name));
                // Throws for an unknown, non-empty domain name; the catch logs it with the domain,
                // field and table names.
                IDomain domain = GetDomain(table, domainName);
                IClassSchemaEdit schemaEdit = (IClassSchemaEdit)table;
                schemaEdit.AlterDomain(field.Name, domain);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_FIELDDOMAIN_SET, domainName, fieldName, tableName, ex.GetExceptionMessage()), ex);
            }       
        }

        /// <summary>
        /// Downgrades the exclusive lock to a shared one and clears alreadyLocked. If alreadyLocked
        /// is false, the method returns after the table lookup and changes nothing.
        /// </summary>
        protected override void ReleaseSchemaLock(string tableName, ref bool alreadyLocked)
        {
            ITable table = GetTable(tableName);
            if (!alreadyLocked)
                return;
            ISchemaLock sch = (ISchemaLock)table;
            sch.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
            alreadyLocked = false;
        }

        /// <summary>
        /// Sets the field-level default value, converted to the field's type.
        /// </summary>
        protected override void ChangeDefaultValue(string tableName, string fieldName, string defaultValue)
        {
            try
            {
                ITable table = GetTable(tableName);
                IField field = AOExtensions.GetField(table, fieldName);
                if (field == null)
                {
                    logger.AddError(String.Format("Field {0} does not exist in table {1}", fieldName, tableName), null);
                    return;
                }
                logger.AddMessage(String.Format(Properties.Resources.MSG_U_DEFVAL_SET, field.Name, defaultValue, ((IDataset)table).Name));
                IClassSchemaEdit4 editor = (IClassSchemaEdit4)table;
                object objDefault = null;
                // The conversion has its own try, so bad text such as "abc" for an Integer field
                // is logged with the table's spelling of the field name and returns before
                // AlterDefaultValue.
                try
                {
                    objDefault = GetDefaultObject(field, defaultValue);
                }
                catch (Exception ex)
                {
                    logger.AddError(String.Format(Properties.Resources.ERR_U_DEFVAL_SET, field.Name, defaultValue, ((IDataset)table).Name, ex.Message), ex);
                    return;
                }
                // An empty value for a numeric or date field arrives here as DBNull, which removes
                // the default.
                editor.AlterDefaultValue(field.Name, objDefault);
                IncrementChangeCount(1);
            }
            catch (Exception ex)
            {
                logger.AddError(String.Format(Properties.Resources.ERR_U_DEFVAL_SET, fieldName, defaultValue, tableName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Used when building new annotation classes. A size of exactly 0 turns the mask off and
        /// sets its size to 0; any other size, negative included, turns on a halo of that size.
        /// </summary>
        private void SetHaloSize(ISymbol symbol, double size, AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNOHALO_SET, annoRep.Name, annoClassRep.Name));
            IMask mask = (IMask)symbol;
            if (size == 0)
            {
                mask.MaskSize = 0;
                mask.MaskStyle = esriMaskStyle.esriMSNone;
            }
            else
            {
                mask.MaskStyle = esriMaskStyle.esriMSHalo;
                mask.MaskSize = size;
            }
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Updates the font of one annotation class and saves it with UpdateProperties once the
        /// helper has changed the symbol.
        /// </summary>
        protected override void UpdateFont(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            //Open the Annotation Features Class and Annotation Properties Collection 
            IFeatureClass anFeatureClass = (IFeatureClass)GetTable(annoRep.Name);            
            IAnnotationClassExtension anAnnoClassExt = anFeatureClass.Extension as IAnnotationClassExtension;
            IAnnotateLayerPropertiesCollection2 anProperties2 = anAnnoClassExt.AnnoProperties as IAnnotateLayerPropertiesCollection2;
            // get_Properties takes a position in the collection, and the class's AnnoClassID is
            // used as that position; CreateAnnotationFC adds classes sorted by AnnoClassID.
            IAnnotateLayerProperties anPropertiesBase = anProperties2.get_Properties(annoClassRep.AnnoClassID.Value);
            UpdateFont(annoRep, annoClassRep, anAnnoClassExt, anPropertiesBase);
            IAnnoClassAdmin3 anClassAdmin3 = (IAnnoClassAdmin3)anAnnoClassExt;
            // The label-property changes made in the helper are stored only by this call.
            anClassAdmin3.UpdateProperties();
        }
        
        /// <summary>
        /// Changes font name, size and colour of the symbol that the class's SymbolID points to,
        /// then puts the symbol back in the collection and in the label engine properties.
        /// </summary>
        private void UpdateFont(AnnoRep annoRep, AnnoClassRep annoClassRep, IAnnotationClassExtension annoExt, IAnnotateLayerProperties layerProps)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNOFONT_SET, annoRep.Name, annoClassRep.Name));
            //Get the label engine properties
            ILabelEngineLayerProperties annoLEProps = (ILabelEngineLayerProperties)layerProps;
            //Get the symbol collection object from the annotation class extension 
            ISymbolCollection annoSymColl = annoExt.SymbolCollection;
            //Get the current symbol
            ISymbol currentSym = annoSymColl.get_Symbol(annoLEProps.SymbolID);
            //You requiring a TextSymbol object from the retrieved symbol object 
            ITextSymbol annoTextSym = (ITextSymbol)currentSym;
            //Now set the various text properties
            stdole.IFontDisp annoFont = annoTextSym.Font;
            // The font object is read from the symbol, renamed and assigned back, because the
            // symbol's Font property hands out a font object that is changed and then set again.
            annoFont.Name = annoClassRep.FontName.Value;
            annoTextSym.Font = annoFont;
            annoFont.Size = (decimal)annoClassRep.FontSize.Value;
            annoTextSym.Size = annoClassRep.FontSize.Value;
            string color = annoClassRep.FontColor.Value;
            // The "#" is stripped and the rest parsed as hex. Example: "#1A2B3C" becomes 0x1A2B3C
            // = 1715004, which goes to RGB unchanged. Text that is not hex throws FormatException,
            // and nothing here catches it.
            int colorVal = int.Parse(color.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
            IColor textColor = new RgbColorClass();
            textColor.RGB = colorVal;
            annoTextSym.Color = textColor;

            //Replace the symbol in the symbol collection 
            annoSymColl.Replace(annoLEProps.SymbolID, currentSym);
            //Retrieve the updated text symbol object and replace the symbol within the label engine properties object 
            annoLEProps.Symbol = (ITextSymbol)annoSymColl.get_Symbol(annoLEProps.SymbolID);
            // The count covers the symbol change; the caller's UpdateProperties writes it to the
            // class.
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Same lookup as UpdateFont, but for the halo; the helper changes the mask and this method
        /// stores it with UpdateProperties.
        /// </summary>
        protected override void UpdateHalo(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            //Open the Annotation Features Class and Annotation Properties Collection 
            IFeatureClass anFeatureClass = (IFeatureClass)GetTable(annoRep.Name);
            IAnnotationClassExtension anAnnoClassExt = anFeatureClass.Extension as IAnnotationClassExtension;
            IAnnotateLayerPropertiesCollection2 anProperties2 = anAnnoClassExt.AnnoProperties as IAnnotateLayerPropertiesCollection2;
            // The class is again fetched by position, using its AnnoClassID as the index.
            IAnnotateLayerProperties anPropertiesBase = anProperties2.get_Properties(annoClassRep.AnnoClassID.Value);
            UpdateHalo(anAnnoClassExt, anPropertiesBase, annoRep, annoClassRep);
            IAnnoClassAdmin3 anClassAdmin3 = (IAnnoClassAdmin3)anAnnoClassExt;
            anClassAdmin3.UpdateProperties();
        }

        /// <summary>
        /// Applies only the where clause and expression settings the model marks as Changed, then
        /// stores them with UpdateProperties.
        /// </summary>
        protected override void UpdateExpressionProps(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            //Open the Annotation Features Class and Annotation Properties Collection 
            ITable table = GetTable(annoRep.Name);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNO_EXPPROPS_SET, annoRep.Name, annoClassRep.Name));
            IAnnotationClassExtension anAnnoClassExt = table.Extension as IAnnotationClassExtension;
            IAnnoClassAdmin3 anClassAdmin3 = (IAnnoClassAdmin3)anAnnoClassExt;
            IAnnotateLayerPropertiesCollection2 anProperties2 = anAnnoClassExt.AnnoProperties as IAnnotateLayerPropertiesCollection2;

            IAnnotateLayerProperties anPropertiesBase = anProperties2.get_Properties(annoClassRep.AnnoClassID.Value);
            ILabelEngineLayerProperties2 anLabelEngine2 = (ILabelEngineLayerProperties2)anPropertiesBase;
            IAnnotateLayerProperties anLayerProperties = (IAnnotateLayerProperties)anLabelEngine2;
            //Use the label engine properties object to set the desired label properties
            if (annoClassRep.WhereClause.Changed)
            {
                // The where clause is set on the annotate properties, while the expression below
                // goes on the label engine view of the same object.
                anPropertiesBase.WhereClause = annoClassRep.WhereClause.Value;
            }
            if (annoClassRep.Expression.Changed)
            {
                anLabelEngine2.Expression = annoClassRep.Expression.Value;
                anLabelEngine2.IsExpressionSimple = AnnoExpressionSimple(annoClassRep.Expression.Value);
                // A parser name other than the three listed leaves the existing parser in place,
                // unlike the create methods, which fall back to VBScript.
                if (annoClassRep.Parser.Value == "Python")
                    anLabelEngine2.ExpressionParser = new AnnotationPythonEngine();
                else if (annoClassRep.Parser.Value == "JScript")
                    anLabelEngine2.ExpressionParser = new AnnotationJScriptEngine();
                else if (annoClassRep.Parser.Value == "VBScript")
                    anLabelEngine2.ExpressionParser = new AnnotationVBScriptEngine();
                else
                { }
            }
            
            // UpdateProperties runs even when nothing was marked Changed, and the count goes up
            // either way.
            anClassAdmin3.UpdateProperties();
            IncrementChangeCount(1);
        }
        /// <summary>
        /// A size of 0 or below turns the mask off but leaves MaskSize as it was. A positive size
        /// turns on the halo mask at that size.
        /// </summary>
        private void UpdateHalo(IAnnotationClassExtension annoExt, IAnnotateLayerProperties layerProps, AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNOHALO_SET, annoRep.Name, annoClassRep.Name));
            //Get the label engine properties
            ILabelEngineLayerProperties annoLEProps = (ILabelEngineLayerProperties)layerProps;
            //Get the symbol collection object from the annotation class extension 
            ISymbolCollection annoSymColl = annoExt.SymbolCollection;
            //Get the current symbol
            ISymbol currentSym = annoSymColl.get_Symbol(annoLEProps.SymbolID);
            //Get the mask of the retrieved symbol object 
            IMask mask = (IMask)currentSym;
            //Now set the halo size
            double haloSize = annoClassRep.HaloSize.Value;
            // Example: a halo size of 2 turns on a halo of size 2; a size of 0 or -1 turns the
            // mask off and leaves its previous size.
            if (haloSize <= 0)
            {
                mask.MaskStyle = esriMaskStyle.esriMSNone;
            }
            else
            {
                mask.MaskStyle = esriMaskStyle.esriMSHalo;
                mask.MaskSize = haloSize;
            }
            //Replace the symbol in the symbol collection 
            annoSymColl.Replace(annoLEProps.SymbolID, currentSym);
            //Retrieve the updated text symbol object and replace the symbol within the label engine properties object 
            annoLEProps.Symbol = (ITextSymbol)annoSymColl.get_Symbol(annoLEProps.SymbolID);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Builds an annotation feature class with all its label classes in one call to the FDO
        /// graphics layer factory, then sets the alias, adds an optional global ID field and runs
        /// UpdateFields. The locked flag is passed through to UpdateFields.
        /// </summary>
        protected override void CreateAnnotationFC(AnnoRep annoRep, ref bool locked)
        {
            IFeatureWorkspace fws = (IFeatureWorkspace)_workspace;
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNOFC_ADD, annoRep.Name));
            IAnnotateLayerPropertiesCollection2 anAnnoLayerPropColl2 = new AnnotateLayerPropertiesCollection();

            //Create a new symbol collection to store the annotation symbology 
            ISymbolCollection anAnnoSymbolCollection = new SymbolCollectionClass();
            ISpatialReference spatialReference = null;
            // The spatial reference comes from the feature dataset when one is named; otherwise
            // from the model's spatial reference, without the "UNKNOWN" case that
            // CreateFeatureClass has.
            if (annoRep.FeatureDataset.Value != "")
            {
                IFeatureDataset annoFDS = null;
                try
                {
                    annoFDS = fws.OpenFeatureDataset(annoRep.FeatureDataset.Value);
                }
                catch (Exception)
                {
                    // The dataset is opened straight from the workspace here, not through
                    // GetFeatureDataset, so _lastFDS is neither used nor changed.
                    throw new Exception(String.Format("Feature Dataset {0} does not exist. Cannot continue", annoRep.FeatureDataset));
                }
                spatialReference = ((IGeoDataset)annoFDS).SpatialReference;
            }
            else if (!String.IsNullOrEmpty(annoRep.SpatialReference.Value))
            {
                SpatialReferenceRep srep = _db.SpatialReferences.FirstOrDefault(w => w.Name == annoRep.SpatialReference.Value);
                if (srep == null)
                {
                    logger.AddError(String.Format(Properties.Resources.ERR_U_SPATREF, annoRep.Name), null);
                }
                ISpatialReferenceFactory srf = new SpatialReferenceEnvironment();
                ISpatialReference spatRef = null;
                int status;
                // A spatial reference name missing from the model is logged and leaves
                // spatialReference null, so the shape field keeps the description's default.
                if (srep != null)
                    srf.CreateESRISpatialReference(srep.SRInfo.Value, out spatRef, out status);
                spatialReference = spatRef;
            }
            #region Generate Properties from list
            // Classes are added in AnnoClassID order, so their positions in the properties
            // collection follow the IDs in that order; the update methods look classes up by
            // position using AnnoClassID.
            foreach (AnnoClassRep annoClass in annoRep.Classes.OrderBy(w=>w.AnnoClassID.Value))
            {
                string name = annoClass.Name;
                int sid = annoClass.SymbolID.Value;
                string whr = annoClass.WhereClause.Value;
                string expression = annoClass.Expression.Value;
                bool placeOverlap = annoClass.PlaceOverlappingLabels.Value;
                string parser = annoClass.Parser.Value;
                ILabelEngineLayerProperties2 anLabelEngineLayerProps = null;
                // Maplex label engine properties are used only when the class asks for Maplex;
                // otherwise the standard label engine properties are used.
                if (annoClass.UsesMaplex.Value)
                {
                    anLabelEngineLayerProps = new MaplexLabelEngineLayerProperties();
                }
                else
                {
                    anLabelEngineLayerProps = new LabelEngineLayerProperties();
                }
                IAnnotateLayerProperties anAnnoLayerProps = (IAnnotateLayerProperties)anLabelEngineLayerProps;
                anAnnoLayerProps.Class = name;
                anLabelEngineLayerProps.Expression = expression;
                anLabelEngineLayerProps.IsExpressionSimple = AnnoExpressionSimple(expression);
                // Any parser name other than Python or JScript, including an empty one, gets the
                // VBScript engine.
                if (parser == "Python")
                    anLabelEngineLayerProps.ExpressionParser = new AnnotationPythonEngine();
                else if (parser == "JScript")
                    anLabelEngineLayerProps.ExpressionParser = new AnnotationJScriptEngine();
                else
                    anLabelEngineLayerProps.ExpressionParser = new AnnotationVBScriptEngine();
                // NeverRemoveLabel exists only on Maplex overposter properties, so
                // PlaceOverlappingLabels is ignored for standard label engine classes.
                if (annoClass.UsesMaplex.Value)
                {
                    ((IMaplexOverposterLayerProperties)anLabelEngineLayerProps.OverposterLayerProperties).NeverRemoveLabel = placeOverlap;
                }
                anLabelEngineLayerProps.AnnotationClassID = annoClass.AnnoClassID.Value;
                ITextSymbol symbol = anLabelEngineLayerProps.Symbol;
                string font = annoClass.FontName.Value;
                double fontSize = annoClass.FontSize.Value;
                string color = annoClass.FontColor.Value;
                // Same hex parsing as UpdateFont; a bad colour string throws out of the method
                // before the feature class exists.
                int colorVal = int.Parse(color.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
                double haloSize = annoClass.HaloSize.Value;
                //Set up the default text symbol of the label class 
                ITextSymbol anHorizontalTextSymbol = symbol;
                stdole.IFontDisp labelFont = anHorizontalTextSymbol.Font;
                labelFont.Name = font;
                labelFont.Size = Convert.ToDecimal(fontSize);
                anHorizontalTextSymbol.Font = labelFont;
                IColor textColor = new RgbColorClass();
                textColor.RGB = colorVal;
                anHorizontalTextSymbol.Color = textColor;
                anHorizontalTextSymbol.Size = fontSize;
                // The halo is set on the same text symbol before it goes into the collection, so
                // the stored symbol already carries the mask.
                SetHaloSize(anHorizontalTextSymbol, haloSize, annoRep, annoClass);
                //Store the text symbol in the collection under the symbol ID and give it a name 
                ISymbol anHorizontalSymbol = (ISymbol)anHorizontalTextSymbol;
                ISymbolCollection2 anHorizontalSymbolColl = (ISymbolCollection2)anAnnoSymbolCollection;
                // The symbol is stored under the model's own SymbolID, so label classes and
                // symbols keep the IDs given in the model; two classes with the same SymbolID
                // share one slot.
                anHorizontalSymbolColl.set_Symbol(sid, anHorizontalSymbol);
                anHorizontalSymbolColl.RenameSymbol(sid, name);

                //Assign the symbol id to be used with the new label class 
                anLabelEngineLayerProps.SymbolID = sid;

                //Set the where clause of the annotation layer properties, and add it to the annotation layer properties collection 
                anAnnoLayerProps.WhereClause = whr;
                // Add returns the position of the new properties in the collection; that position
                // is used to fetch them again just below.
                int anHorizontalClassID = anAnnoLayerPropColl2.Add(anAnnoLayerProps);

                //Retrieve the annotation layer properties, cast it to a label engine layer properties object 
                IAnnotateLayerProperties anQueryAnnoProps1 = anAnnoLayerPropColl2.get_Properties(anHorizontalClassID);
                ILabelEngineLayerProperties2 anQueryLEProps1 = (ILabelEngineLayerProperties2)anQueryAnnoProps1;
                // The class ID is set again on the properties fetched back from the collection, so
                // the stored entry carries the model's AnnoClassID.
                anQueryLEProps1.AnnotationClassID = annoClass.AnnoClassID.Value;
            }
            #endregion

            //Create a new graphics layer scale object that will be use for both feature-linked anno and
            //non feature-linked anno
            IGraphicsLayerScale anGraphLayerScale = new GraphicsLayerScaleClass();
            // Reference scale and units come from the model; GetUnits converts the model's units.
            anGraphLayerScale.ReferenceScale = annoRep.ReferenceScale.Value;
            anGraphLayerScale.Units = GetUnits(annoRep.Units);

            // Maplex overposter properties are passed for the whole class, whatever engine each
            // label class uses.
            IOverposterProperties anOverposterProps = new MaplexOverposterPropertiesClass();
            //Create a new object class description
            IObjectClassDescription anObjDesc = new AnnotationFeatureClassDescription();

            IFeatureClassDescription anFeatDesc = (IFeatureClassDescription)anObjDesc;
            // The annotation description's required fields are used as they are; only the shape
            // field's geometry definition is changed.
            IFields anFields = anObjDesc.RequiredFields;

            //Get the index of the shape field
            int anIndex = anFields.FindField(anFeatDesc.ShapeFieldName);
            IField anShapeField = anFields.get_Field(anIndex);

            //Get the geometry definition of the shape field
            IGeometryDef anGeomDef = anShapeField.GeometryDef;
            IGeometryDefEdit anGeomDefEdit = (IGeometryDefEdit)anGeomDef;
            // Without a spatial reference, the geometry definition keeps the description's
            // default.
            if (spatialReference != null)
                anGeomDefEdit.SpatialReference = spatialReference;
            IAnnotationLayerFactory anFDOLayerFact = new FDOGraphicsLayerFactory();

            //Set the following properties that impact the label placement during an edit session 
            bool anAutoLabel = annoRep.CreateWhenFeaturesAdded.Value;
            bool anAutoShapeChange = annoRep.UpdateWhenShapeModified.Value;
            bool anRequireSymSel = annoRep.RequireSymbolToBeSelected.Value;
            // Callout leaders are always turned on; the other three edit-time flags come from the
            // model.
            bool anCalloutLead = true;

            IFeatureDataset fds = null;
            // The dataset is opened a second time for the factory call; fds stays null for a class
            // at the workspace root.
            if (annoRep.FeatureDataset.Value != "")
            {
                try
                {
                    fds = fws.OpenFeatureDataset(annoRep.FeatureDataset.Value);
                }
                catch (Exception)
                {
                    throw new Exception(String.Format("Feature Dataset {0} does not exist. Cannot continue", annoRep.FeatureDataset));
                }
            }

            // The factory creates the annotation feature class in the workspace, or in fds when
            // given, with the collected properties, symbols and scale, and returns a layer whose
            // FeatureClass is the new class.
            IAnnotationLayer anAnnoLayer = anFDOLayerFact.CreateAnnotationLayer
                (fws,
                fds,
                annoRep.Name,
                anGeomDef,
                null,
                anAnnoLayerPropColl2 as IAnnotateLayerPropertiesCollection,
                anGraphLayerScale,
                anAnnoSymbolCollection,
                anAutoLabel,
                anAutoShapeChange,
                anRequireSymSel,
                anCalloutLead,
                anOverposterProps,
                "");


            //Cast the FDO annotation layer into a feature layer 
            IFeatureLayer anFeatLayer = (IFeatureLayer)anAnnoLayer;
            //Get the FDO Feature Class to access the annotation class extension, if need be 
            IFeatureClass anFeatClass = anFeatLayer.FeatureClass;
            IClassSchemaEdit schemaAlias = (IClassSchemaEdit)anFeatClass;
            schemaAlias.AlterAliasName(annoRep.Alias.Value);

            IAnnotationClassExtension anAnnoClassExt = anFeatClass.Extension as IAnnotationClassExtension;
            // A global ID field is added only when the model names one; a failure here throws out
            // of the method, because the private overload rethrows.
            if (!String.IsNullOrEmpty(annoRep.GlobalIDField.Value))
            {
                AddGlobalIDField(anFeatClass as ITable, annoRep.GlobalIDField.Value);
            }
            // UpdateFields receives the caller's locked flag by reference, so any lock it takes or
            // releases is reported back.
            UpdateFields(annoRep, ref locked);
            IncrementChangeCount(1);
            // Caching the new class lets later edits on annoRep.Name skip OpenTable.
            _lastTable = (ITable)anFeatClass;
        }

        /// <summary>
        /// Sets the three edit-time creation flags on the annotation class extension and stores
        /// them with UpdateProperties; a table without an annotation extension fails the cast and
        /// throws.
        /// </summary>
        protected override void ChangeCreationProperties(string tableName, bool createFeatures, bool requireSymbol, bool updateShape)
        {
            ITable table = GetTable(tableName);
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNO_CREATEPROPS_SET, ((IDataset)table).Name));
            IAnnoClassAdmin3 classAdmin3 = (IAnnoClassAdmin3)table.Extension;
            classAdmin3.AutoCreate = createFeatures;
            classAdmin3.RequireSymbolID = requireSymbol;
            classAdmin3.UpdateOnShapeChange = updateShape;
            classAdmin3.UpdateProperties();
            IncrementChangeCount(1);
        }


        protected override void CreateAnnotationClass(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            // The annotation class is opened here and fetched again through the cache further
            // down.
            logger.AddMessage(String.Format(Properties.Resources.MSG_U_ANNOCLASS_ADD, annoClassRep.Name, ((IDataset)GetTable(annoRep.Name)).Name));
            string name = annoClassRep.Name;
            int sid = annoClassRep.SymbolID.Value;
            string whr = annoClassRep.WhereClause.Value;
            string expression = annoClassRep.Expression.Value;
            string parser = annoClassRep.Parser.Value;
            bool placeOverlap = annoClassRep.PlaceOverlappingLabels.Value;
            ILabelEngineLayerProperties2 anLabelEngineLayerProps = null;
            if (annoClassRep.UsesMaplex.Value)
            {
                anLabelEngineLayerProps = new MaplexLabelEngineLayerProperties();
            }
            else
            {
                anLabelEngineLayerProps = new LabelEngineLayerProperties();
            }
            IAnnotateLayerProperties anAnnoLayerProps = (IAnnotateLayerProperties)anLabelEngineLayerProps;
            anAnnoLayerProps.Class = name;
            anLabelEngineLayerProps.Expression = expression;
            anLabelEngineLayerProps.IsExpressionSimple = AnnoExpressionSimple(expression);
            // The parser is chosen as in CreateAnnotationFC: any name other than Python or JScript
            // gives VBScript.
            if (parser == "Python")
                anLabelEngineLayerProps.ExpressionParser = new AnnotationPythonEngine();
            else if (parser == "JScript")
                anLabelEngineLayerProps.ExpressionParser = new AnnotationJScriptEngine();
            else
                anLabelEngineLayerProps.ExpressionParser = new AnnotationVBScriptEngine();
            // As in CreateAnnotationFC, PlaceOverlappingLabels applies only to Maplex classes.
            if (annoClassRep.UsesMaplex.Value)
            {
                ((IMaplexOverposterLayerProperties)anLabelEngineLayerProps.OverposterLayerProperties).NeverRemoveLabel = placeOverlap;
            }
            ITextSymbol symbol = anLabelEngineLayerProps.Symbol;
            string font = annoClassRep.FontName.Value;
            double fontSize = annoClassRep.FontSize.Value;
            string color = annoClassRep.FontColor.Value;
            int colorVal = int.Parse(color.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
            double haloSize = annoClassRep.HaloSize.Value;
            //Set up the default text symbol of the label class 
            ITextSymbol anHorizontalTextSymbol = symbol;
            stdole.IFontDisp labelFont = anHorizontalTextSymbol.Font;
            labelFont.Name = font;
            labelFont.Size = Convert.ToDecimal(fontSize);
            anHorizontalTextSymbol.Font = labelFont;
            IColor textColor = new RgbColorClass();
            textColor.RGB = colorVal;
            anHorizontalTextSymbol.Color = textColor;
            anHorizontalTextSymbol.Size = fontSize;
            // The halo is set before the symbol is added, so the stored symbol carries it.
            SetHaloSize(anHorizontalTextSymbol, haloSize, annoRep, annoClassRep);
            //Add the text symbol to the symbol collection of the annotation class and give it a name 
            ISymbol anHorizontalSymbol = (ISymbol)anHorizontalTextSymbol;
            IAnnotationClassExtension annoClassExt = (IAnnotationClassExtension)GetTable(annoRep.Name).Extension;
            ISymbolCollection2 anHorizontalSymbolColl = (ISymbolCollection2)annoClassExt.SymbolCollection;
            ISymbolIdentifier2 anHorizontalSymbolIdent = null;
            // AddSymbol picks its own identifier, which the label class below must use.
            anHorizontalSymbolColl.AddSymbol(anHorizontalSymbol, name, out anHorizontalSymbolIdent);

            //Assign the symbol id to be used with the new label class 
            anLabelEngineLayerProps.SymbolID = anHorizontalSymbolIdent.ID;

            //Set the where clause of the annotation layer properties, and add it to the annotation layer properties collection 
            IAnnotateLayerPropertiesCollection2 anAnnoLayerPropColl2 = (IAnnotateLayerPropertiesCollection2)annoClassExt.AnnoProperties;
            anAnnoLayerProps.WhereClause = whr;
            // Add returns the new entry's position, used to fetch the stored entry and set the
            // model's AnnoClassID on it.
            int anHorizontalClassID = anAnnoLayerPropColl2.Add(anAnnoLayerProps);

            //Retrieve the annotation layer properties, cast it to a label engine layer properties object 
            IAnnotateLayerProperties anQueryAnnoProps1 = anAnnoLayerPropColl2.get_Properties(anHorizontalClassID);
            ILabelEngineLayerProperties2 anQueryLEProps1 = (ILabelEngineLayerProperties2)anQueryAnnoProps1;
            anQueryLEProps1.AnnotationClassID = annoClassRep.AnnoClassID.Value;

            IAnnoClassAdmin3 classAdmin = (IAnnoClassAdmin3)annoClassExt;
            // UpdateProperties stores the new symbol and label class before the matching subtype
            // is added.
            classAdmin.UpdateProperties();
            ISubtypes subs = (ISubtypes)GetTable(annoRep.Name);
            // A subtype is added with code AnnoClassID and the class name as its description,
            // pairing each annotation class with a subtype of the same code.
            subs.AddSubtype(annoClassRep.AnnoClassID.Value, annoClassRep.Name);
            IncrementChangeCount(1);
        }

        /// <summary>
        /// Sets the default subtype code directly, with no log message, no change count and no
        /// check that the code exists.
        /// </summary>
        protected override void SetDefaultSubtype(TableRep tableRep, int subtype)
        {
            ITable table = GetTable(tableRep.Name);
            ISubtypes subTypes = (ISubtypes)table;
            subTypes.DefaultSubtypeCode = subtype;
        }
    }
}
