// Stand-in for ESRI ArcObjects (geodatabase): the interfaces and enums of ESRI.ArcGIS.Geodatabase
// that the core library calls, written from its callers. The classes behind them are in Store.cs,
// Workspace.cs and Datasets.cs.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriConnectionDBMS { esriConnectionDBMS_Unknown, esriConnectionDBMS_SQLServer }
    /// <summary>
    /// Holds five dataset types numbered 0 to 4 in listed order; ArcObjects' esriDatasetType has
    /// more, such as geometric networks and topologies, and starts esriDTAny at 1, so stored
    /// integers do not match.
    /// </summary>
    public enum esriDatasetType { esriDTAny, esriDTTable, esriDTFeatureClass, esriDTRelationshipClass, esriDTFeatureDataset }
    /// <summary>
    /// Numbered from 0 in listed order, while ArcObjects gives esriFTSimple the value 1 and orders
    /// the others differently, so integers cast from one do not carry over to the other.
    /// </summary>
    public enum esriFeatureType
    {
        esriFTSimple, esriFTAnnotation, esriFTDimension, esriFTSimpleEdge, esriFTComplexEdge,
        esriFTSimpleJunction, esriFTComplexJunction, esriFTCoverageAnnotation, esriFTRasterCatalogItem
    }
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger, esriFieldTypeInteger, esriFieldTypeSingle, esriFieldTypeDouble,
        esriFieldTypeString, esriFieldTypeDate, esriFieldTypeOID, esriFieldTypeGeometry, esriFieldTypeBlob,
        esriFieldTypeRaster, esriFieldTypeGUID, esriFieldTypeGlobalID, esriFieldTypeXML
    }
    public enum esriNetworkClassAncillaryRole { esriNCARNone, esriNCARSourceAndSink }
    public enum esriRelCardinality { esriRelCardinalityOneToOne, esriRelCardinalityOneToMany, esriRelCardinalityManyToMany }
    public enum esriRelNotification { esriRelNotificationNone, esriRelNotificationForward, esriRelNotificationBackward, esriRelNotificationBoth }
    /// <summary>
    /// Only the origin role exists here; ArcObjects' esriRelRole also has Any and Destination, so
    /// get_RelationshipClasses can only ask for classes in which this class is the origin.
    /// </summary>
    public enum esriRelRole { esriRelRoleOrigin }
    public enum esriSchemaLock { esriSharedSchemaLock, esriExclusiveSchemaLock }
    public enum esriWorkspaceType { esriFileSystemWorkspace, esriLocalDatabaseWorkspace, esriRemoteDatabaseWorkspace }

    // ---- workspace ----
    public interface IWorkspace
    {
        string PathName { get; }
        esriWorkspaceType Type { get; }
        IEnumDatasetName get_DatasetNames(esriDatasetType type);
        IEnumDataset get_Datasets(esriDatasetType type);
        void ExecuteSQL(string sql);
    }
    public interface IWorkspace2 { }
    public interface IWorkspaceName { }
    public interface IWorkspaceFactory
    {
        IPropertySet ReadConnectionPropertiesFromFile(string fileName);
        IWorkspace OpenFromFile(string fileName, int hWnd);
        IWorkspaceName Create(string path, string name, IPropertySet connectionProperties, int hWnd);
    }
    public interface IFeatureWorkspace
    {
        ITable OpenTable(string name);
        IFeatureClass OpenFeatureClass(string name);
        IFeatureDataset OpenFeatureDataset(string name);
        IRelationshipClass OpenRelationshipClass(string name);
        IFeatureDataset CreateFeatureDataset(string name, ISpatialReference spatialReference);
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extclsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
        ITable CreateTable(string name, IFields fields, UID clsid, UID extclsid, string configKeyword);
        IRelationshipClass CreateRelationshipClass(string relClassName, IObjectClass originClass, IObjectClass destinationClass,
            string forwardLabel, string backwardLabel, esriRelCardinality cardinality, esriRelNotification notification,
            bool isComposite, bool isAttributed, IFields relAttrFields, string originPrimaryKey, string destPrimaryKey,
            string originForeignKey, string destForeignKey);
    }
    public interface IWorkspaceDomains
    {
        IEnumDomain Domains { get; }
        void AddDomain(IDomain domain);
        IDomain get_DomainByName(string domainName);
        bool get_CanDeleteDomain(string domainName);
        void DeleteDomain(string domainName);
    }
    public interface IWorkspaceDomains2 : IWorkspaceDomains { void AlterDomain(IDomain domain); }
    /// <summary>
    /// Lacks undo and redo of edit operations, which ArcObjects' IWorkspaceEdit offers.
    /// </summary>
    public interface IWorkspaceEdit
    {
        bool IsBeingEdited();
        void StartEditing(bool withUndoRedo);
        void StartEditOperation();
        void StopEditOperation();
        void AbortEditOperation();
        void StopEditing(bool saveEdits);
    }
    public interface ISQLSyntax { void ParseTableName(string fullName, out string dbName, out string ownerName, out string tableName); }
    public interface IDatabaseConnectionInfo2 { string ConnectedUser { get; } }
    public interface IDatabaseConnectionInfo3 : IDatabaseConnectionInfo2 { esriConnectionDBMS ConnectionDBMS { get; } }
    public interface IDatasetContainer { void AddDataset(IDataset dataset); }

    // ---- datasets and names ----
    public interface IDataset
    {
        /// <summary>
        /// Has no Type, Category or Rename, which ArcObjects' IDataset provides.
        /// </summary>
        IWorkspace Workspace { get; }
        string Name { get; }
        IEnumDataset Subsets { get; }
        IName FullName { get; }
        void Delete();
    }
    public interface IDatasetName { string Name { get; } esriDatasetType Type { get; } }
    public interface ITableName { }
    public interface IRelationshipClassName { }
    public interface IFeatureDatasetName
    {
        IEnumDatasetName FeatureClassNames { get; }
        IEnumDatasetName RelationshipClassNames { get; }
        IEnumDatasetName TableNames { get; }
    }
    public interface IEnumDataset { void Reset(); IDataset Next(); }
    public interface IEnumDatasetName { void Reset(); IDatasetName Next(); }
    public interface IGeoDataset { ISpatialReference SpatialReference { get; } }
    public interface IFeatureDataset : IDataset
    {
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extclsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
    }
    public interface IFeatureClassContainer
    {
        int ClassCount { get; }
        IFeatureClass get_Class(int index);
        IFeatureClass get_ClassByID(int classID);
        IEnumFeatureClass Classes { get; }
    }
    public interface IEnumFeatureClass { void Reset(); IFeatureClass Next(); }
    public interface IRelationshipClassContainer
    {
        IRelationshipClass CreateRelationshipClass(string relClassName, IObjectClass originClass, IObjectClass destinationClass,
            string forwardLabel, string backwardLabel, esriRelCardinality cardinality, esriRelNotification notification,
            bool isComposite, bool isAttributed, IFields relAttrFields, string originPrimaryKey, string destPrimaryKey,
            string originForeignKey, string destForeignKey);
    }

    // ---- classes and tables ----
    public interface IClass
    {
        IFields Fields { get; }
        object Extension { get; }
        IIndexes Indexes { get; }
        UID CLSID { get; }
        UID EXTCLSID { get; }
        bool HasOID { get; }
        void AddField(IField field);
        void DeleteField(IField field);
    }
    public interface ITable : IClass { int RowCount(IQueryFilter queryFilter); }
    public interface IObjectClass : IClass
    {
        int ObjectClassID { get; }
        string AliasName { get; }
        IEnumRelationshipClass get_RelationshipClasses(esriRelRole role);
    }
    // IDataset too: GDBReader passes an IFeatureClass where an IDataset is wanted.
    public interface IFeatureClass : IObjectClass, IDataset
    {
        int FeatureClassID { get; }
        esriGeometryType ShapeType { get; }
        string ShapeFieldName { get; }
        esriFeatureType FeatureType { get; }
        int FeatureCount(IQueryFilter queryFilter);
        IFeatureCursor Search(IQueryFilter queryFilter, bool recycling);
        IFeature CreateFeature();
    }
    /// <summary>
    /// Empty here, while ArcObjects' IFeature carries Shape, OID, Value and Store; this stub's
    /// features are read through its Feature class instead, as the label parser does.
    /// </summary>
    public interface IFeature { }
    public interface IFeatureCursor { IFeature NextFeature(); }
    /// <summary>
    /// WhereClause can only be set and there is no SubFields, unlike ArcObjects' IQueryFilter,
    /// where both can be read and set.
    /// </summary>
    public interface IQueryFilter { string WhereClause { set; } }
    public interface IObjectClassInfo2 { }
    public interface IArchivableObject { bool IsArchiving { get; } }
    public interface ITableAttachments { bool HasAttachments { get; } }
    public interface IVersionedObject { bool IsRegisteredAsVersioned { get; } }
    public interface IVersionedView { string VersionedViewName { get; } }
    public interface ISchemaLock { void ChangeSchemaLock(esriSchemaLock schemaLock); }
    public interface IClassSchemaEdit
    {
        void AlterAliasName(string name);
        void AlterDomain(string fieldName, IDomain domain);
        void AlterDefaultValue(string fieldName, object value);
    }
    public interface IClassSchemaEdit2 : IClassSchemaEdit { void AlterFieldAliasName(string fieldName, string aliasName); }
    public interface IClassSchemaEdit3 : IClassSchemaEdit2 { void AddGlobalID(string globalIDFieldName); }
    public interface IClassSchemaEdit4 : IClassSchemaEdit3
    {
        string CreatedAtFieldName { set; }
        string CreatorFieldName { set; }
        string EditedAtFieldName { set; }
        string EditorFieldName { set; }
        bool IsTimeInUTC { set; }
    }
    public interface ISubtypes
    {
        IEnumSubtype Subtypes { get; }
        bool HasSubtype { get; }
        string SubtypeFieldName { get; set; }
        int DefaultSubtypeCode { set; }
        IDomain get_Domain(int subtypeCode, string fieldName);
        void set_Domain(int subtypeCode, string fieldName, IDomain domain);
        object get_DefaultValue(int subtypeCode, string fieldName);
        void set_DefaultValue(int subtypeCode, string fieldName, object value);
        void AddSubtype(int subtypeCode, string subtypeName);
        void DeleteSubtype(int subtypeCode);
    }
    public interface IEnumSubtype { void Reset(); string Next(out int subtypeCode); }
    public interface IObjectClassDescription { IFields RequiredFields { get; } }
    public interface IFeatureClassDescription { string ShapeFieldName { get; } }

    // ---- fields and indexes ----
    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        int Precision { get; }
        int Scale { get; }
        bool IsNullable { get; }
        bool Required { get; }
        bool Editable { get; }
        IDomain Domain { get; }
        object DefaultValue { get; }
        IGeometryDef GeometryDef { get; }
    }
    public interface IFieldEdit
    {
        string Name { set; }
        string AliasName { set; }
        esriFieldType Type { set; }
        int Length { set; }
        int Precision { set; }
        int Scale { set; }
        bool IsNullable { set; }
        IDomain Domain { set; }
        object DefaultValue { set; }
        IGeometryDef GeometryDef { get; }
    }
    /// <summary>The indexed property Fields.Field[i].</summary>
    public interface IIndexedField { IField this[int index] { get; } }
    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        IIndexedField Field { get; }
        int FindField(string name);
    }
    public interface IFieldsEdit { void AddField(IField field); }
    public interface IFieldChecker
    {
        IWorkspace ValidateWorkspace { set; }
        void Validate(IFields fields, out IEnumFieldError errors, out IFields fixedFields);
    }
    public interface IEnumFieldError { }
    public interface IGeometryDef { bool HasM { get; } bool HasZ { get; } }
    public interface IGeometryDefEdit
    {
        esriGeometryType GeometryType { set; }
        bool HasM { set; }
        bool HasZ { set; }
        ISpatialReference SpatialReference { set; }
    }
    public interface IIndex { string Name { get; } IFields Fields { get; } bool IsUnique { get; } bool IsAscending { get; } }
    public interface IIndexes { int IndexCount { get; } IIndex get_Index(int index); }

    // ---- domains ----
    public interface IDomain
    {
        string Owner { get; }
        string Name { get; set; }
        esriFieldType FieldType { get; set; }
        string Description { get; set; }
    }
    public interface IEnumDomain { void Reset(); IDomain Next(); }
    public interface ICodedValueDomain
    {
        int CodeCount { get; }
        object get_Value(int index);
        string get_Name(int index);
        void AddCode(object value, string name);
        void DeleteCode(object value);
    }
    public interface ICodedValueDomain2 : ICodedValueDomain
    {
        void SortByValue(bool descending);
        void SortByName(bool descending);
    }
    public interface IRangeDomain { object MinValue { get; set; } object MaxValue { get; set; } }

    // ---- relationship classes ----
    public interface IRelationshipClass
    {
        IObjectClass OriginClass { get; }
        IObjectClass DestinationClass { get; }
        string ForwardPathLabel { get; }
        string BackwardPathLabel { get; }
        esriRelCardinality Cardinality { get; }
        esriRelNotification Notification { get; }
        bool IsComposite { get; }
        bool IsAttributed { get; }
        string OriginPrimaryKey { get; }
        string OriginForeignKey { get; }
        string DestinationPrimaryKey { get; }
        string DestinationForeignKey { get; }
    }
    public interface IRelationshipClass3 { bool IsAttachmentRelationship { get; } }
    public interface IEnumRelationshipClass { void Reset(); IRelationshipClass Next(); }

    // ---- geometric networks ----
    public interface IGeometricNetwork
    {
        IFeatureDataset FeatureDataset { get; }
        IEnumFeatureClass get_ClassesByType(esriFeatureType featureType);
        IFeatureClass OrphanJunctionFeatureClass { get; }
        IEnumRule Rules { get; }
        IEnumRule get_RulesByClassAndSubtype(int classID, int subtypeCode);
        void AddRule(IRule rule);
        void DeleteRule(IConnectivityRule rule);
    }
    public interface INetworkCollection { IGeometricNetwork get_GeometricNetwork(int index); }
    public interface INetworkClass
    {
        IGeometricNetwork GeometricNetwork { get; }
        esriFeatureType FeatureType { get; }
        esriNetworkClassAncillaryRole NetworkAncillaryRole { get; }
    }
    public interface IRule { }
    public interface IConnectivityRule : IRule { }
    public interface IEnumRule { void Reset(); IRule Next(); }
    public interface IEdgeConnectivityRule : IConnectivityRule
    {
        int FromEdgeClassID { get; }
        int FromEdgeSubtypeCode { get; }
        int ToEdgeClassID { get; }
        int ToEdgeSubtypeCode { get; }
        int JunctionCount { get; }
        int get_JunctionClassID(int index);
        int get_JunctionSubtypeCode(int index);
        int DefaultJunctionClassID { get; }
        int DefaultJunctionSubtypeCode { get; }
    }
    public interface IJunctionConnectivityRule : IConnectivityRule
    {
        int EdgeClassID { get; }
        int EdgeSubtypeCode { get; }
        int JunctionClassID { get; }
        int JunctionSubtypeCode { get; }
        int EdgeMinimumCardinality { get; }
        int EdgeMaximumCardinality { get; }
        int JunctionMinimumCardinality { get; }
        int JunctionMaximumCardinality { get; }
    }
    public interface IJunctionConnectivityRule2 : IJunctionConnectivityRule { bool DefaultJunction { get; } }

    // ---- data elements (geoprocessing) ----
    public interface IDataElement { }
    public interface IDETable { }
    public interface IDEEditorTracking { bool EditorTrackingEnabled { get; } }
}
