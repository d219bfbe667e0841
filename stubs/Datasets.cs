// Stand-in for ESRI ArcObjects (geodatabase datasets): tables, feature classes, fields, indexes,
// subtypes, domains, relationship classes, feature datasets, geometric networks with their
// connectivity rules, rows and features. Every object works on the store of its workspace
// (Store.cs) and every change is saved to the store file at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    // ------------------------------------------------------------------ tables and feature classes
    internal abstract class ObjectClassBase : IDataset, ITable, IObjectClass, ISubtypes, IClassSchemaEdit4, ISchemaLock,
        IVersionedObject, IVersionedView, IArchivableObject, ITableAttachments, IObjectClassInfo2
    {
        internal readonly Workspace Ws;
        internal readonly ClassData Data;
        internal esriSchemaLock SchemaLock = esriSchemaLock.esriSharedSchemaLock;
        object _extension;

        protected ObjectClassBase(Workspace ws, ClassData data) { Ws = ws; Data = data; }
        protected Store Store => Ws.Store;
        protected void Save() => Store.Save();

        // ---- IDataset
        public IWorkspace Workspace => Ws;
        public string Name => Data.Name;
        public IEnumDataset Subsets => new EnumDataset(Enumerable.Empty<IDataset>());
        public IName FullName => Ws.NameOf(Data);

        /// <summary>Deletes the class with its rows and the relationship classes that use it.</summary>
        public void Delete()
        {
            if (!Store.Classes.Contains(Data)) throw StoreError.Com(Data.Name + " no longer exists");
            if (Store.NetworkOf(Data.Name) != null) throw StoreError.Com(Data.Name + " is part of a geometric network");
            Store.Relationships.RemoveAll(r => Store.Same(r.Origin, Data.Name) || Store.Same(r.Destination, Data.Name));
            foreach (var c in Store.Classes.Where(c => c.Anno != null && Store.Same(c.Anno.LinkedClass, Data.Name))) c.Anno.LinkedClass = null;
            Store.Classes.Remove(Data);
            Save();
        }

        // ---- IClass / ITable / IObjectClass
        public IFields Fields => new Fields(Data.Fields.Select(f => f.Clone()).ToList(), Store);

        public object Extension
        {
            get
            {
                if (Data.FeatureType == esriFeatureType.esriFTAnnotation && Data.Anno != null)
                    return _extension ?? (_extension = new AnnotationClassExtension(Ws, Data));
                if (Data.FeatureType == esriFeatureType.esriFTDimension)
                    return _extension ?? (_extension = new DimensionClassExtension());
                return null;
            }
        }

        public IIndexes Indexes => new Indexes(Data, Store);
        public UID CLSID => new UIDClass { Value = Data.Clsid ?? (Data.IsFeatureClass ? "esriGeoDatabase.Feature" : "esriGeoDatabase.Object") };
        public UID EXTCLSID => Data.ExtClsid == null ? null : new UIDClass { Value = Data.ExtClsid };
        public bool HasOID => Data.OidField != null;
        public int ObjectClassID => Data.Id;
        public string AliasName => Data.Alias ?? ESRI.ArcGIS.Geodatabase.Workspace.Unqualified(Data.Name);

        public void AddField(IField field)
        {
            var f = FieldUtil.DataOf(field).Clone();
            f.DetachedDomain = null;
            if (string.IsNullOrWhiteSpace(f.Name)) throw StoreError.Com("a field needs a name");
            if (Data.Field(f.Name) != null) throw StoreError.Com(Data.Name + " already has a field " + f.Name);
            if (f.Type == esriFieldType.esriFieldTypeOID || f.Type == esriFieldType.esriFieldTypeGeometry)
                throw StoreError.Com("a " + Xml.EnumText(f.Type, "esriFieldType") + " field cannot be added to " + Data.Name);
            if (f.Type == esriFieldType.esriFieldTypeGlobalID && Data.Fields.Any(x => x.Type == esriFieldType.esriFieldTypeGlobalID))
                throw StoreError.Com(Data.Name + " already has a GlobalID field");
            if (f.Domain != null)
            {
                var d = Store.FindDomain(f.Domain) ?? throw StoreError.Com("no domain " + f.Domain);
                f.Domain = d.Name;
            }
            object value = Values.To(f.Type, f.Default);
            if (!f.Nullable && value == null && Data.Rows.Count > 0)
                throw StoreError.Com("a field that does not allow nulls needs a default value when the table has rows");
            Data.Fields.Add(f);
            Data.FillSubtypes();
            foreach (var r in Data.Rows) r[f.Name] = value;
            Save();
        }

        public void DeleteField(IField field)
        {
            var f = Data.Field(FieldUtil.DataOf(field).Name) ?? throw StoreError.Com("no field " + FieldUtil.DataOf(field).Name + " in " + Data.Name);
            if (f.Required) throw StoreError.Com("the required field " + f.Name + " cannot be deleted");
            if (Store.Same(f.Name, Data.SubtypeField)) throw StoreError.Com(f.Name + " is the subtype field of " + Data.Name);
            Data.Fields.Remove(f);
            foreach (var r in Data.Rows) r.Remove(f.Name);
            foreach (var s in Data.Subtypes) s.Fields.Remove(f.Name);
            Data.Indexes.RemoveAll(ix => ix.Fields.Any(x => Store.Same(x, f.Name)));
            Save();
        }

        public int RowCount(IQueryFilter queryFilter) => Rows(queryFilter).Count();

        static readonly Regex NullTest = new Regex(@"^\s*(?<f>[^\s]+)\s+IS\s+(?<not>NOT\s+)?NULL\s*$", RegexOptions.IgnoreCase);

        /// <summary>The rows a filter selects: no filter or an empty where clause selects all;
        /// "FIELD IS [NOT] NULL" is understood; anything else throws.</summary>
        internal IEnumerable<Dictionary<string, object>> Rows(IQueryFilter filter)
        {
            string where = (filter as QueryFilterClass)?.Where;
            if (string.IsNullOrWhiteSpace(where)) return Data.Rows.ToList();
            // Unlike ArcObjects, which passes a where clause to the database's SQL, this stub
            // accepts only the IS NULL or IS NOT NULL form, in any case. A row that lacks the
            // field counts as null.
            var m = NullTest.Match(where);
            if (!m.Success) throw StoreError.Com("the stand-in only understands 'FIELD IS [NOT] NULL' where clauses: " + where);
            var f = Data.Field(m.Groups["f"].Value) ?? throw StoreError.Com("no field " + m.Groups["f"].Value + " in " + Data.Name);
            bool not = m.Groups["not"].Success;
            return Data.Rows.Where(r => (r.TryGetValue(f.Name, out var v) && v != null) == not).ToList();
        }

        /// <summary>
        /// The role argument is ignored: only relationship classes that have this class as origin
        /// are returned. ArcObjects chooses them by role and, for esriRelRoleAny, returns
        /// destination roles too.
        /// </summary>
        public IEnumRelationshipClass get_RelationshipClasses(esriRelRole role) =>
            new EnumRelationshipClass(Store.Relationships.Where(r => Store.Same(r.Origin, Data.Name)).Select(r => (IRelationshipClass)Ws.Wrap(r)));

        // ---- ISubtypes
        public bool HasSubtype => Data.HasSubtypeField;

        /// <summary>The subtypes; a class without a subtype field gives one subtype, code 0, named
        /// after the class.</summary>
        public IEnumSubtype Subtypes => new EnumSubtype(HasSubtype
            ? Data.Subtypes.Select(s => new KeyValuePair<int, string>(s.Code, s.Name))
            : new[] { new KeyValuePair<int, string>(0, ESRI.ArcGIS.Geodatabase.Workspace.Unqualified(Data.Name)) });

        public string SubtypeFieldName
        {
            get => Data.SubtypeField ?? "";
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Data.SubtypeField = null;
                    Data.Subtypes.Clear();
                }
                else
                {
                    var f = Data.Field(value) ?? throw StoreError.Com("no field " + value + " in " + Data.Name);
                    if (f.Type != esriFieldType.esriFieldTypeSmallInteger && f.Type != esriFieldType.esriFieldTypeInteger)
                        throw StoreError.Com("the subtype field must be a SmallInteger or Integer field");
                    Data.SubtypeField = f.Name;
                }
                Save();
            }
        }

        public int DefaultSubtypeCode
        {
            set
            {
                if (Data.Subtype(value) == null) throw StoreError.Com(Data.Name + " has no subtype " + value);
                Data.DefaultSubtype = value;
                Save();
            }
        }

        FieldData FieldOf(string name) => Data.Field(name) ?? throw StoreError.Com("no field " + name + " in " + Data.Name);
        SubtypeData SubtypeOf(int code) => Data.Subtype(code) ?? throw StoreError.Com(Data.Name + " has no subtype " + code);

        public IDomain get_Domain(int subtypeCode, string fieldName)
        {
            var f = FieldOf(fieldName);
            string name = f.Domain;
            if (HasSubtype) name = Data.SubField(SubtypeOf(subtypeCode), f).Domain;
            var d = string.IsNullOrEmpty(name) ? null : Store.FindDomain(name);
            return d == null ? null : DomainUtil.Make(d.Clone());
        }

        public void set_Domain(int subtypeCode, string fieldName, IDomain domain)
        {
            var f = FieldOf(fieldName);
            var st = SubtypeOf(subtypeCode);
            Data.SubField(st, f).Domain = domain == null ? "" : StoredDomainFor(f, domain).Name;
            Save();
        }

        public object get_DefaultValue(int subtypeCode, string fieldName)
        {
            var f = FieldOf(fieldName);
            string text = f.Default;
            if (HasSubtype) text = Data.SubField(SubtypeOf(subtypeCode), f).Default;
            return string.IsNullOrEmpty(text) ? null : Values.To(f.Type, text);
        }

        public void set_DefaultValue(int subtypeCode, string fieldName, object value)
        {
            var f = FieldOf(fieldName);
            var st = SubtypeOf(subtypeCode);
            Data.SubField(st, f).Default = Values.Text(Values.To(f.Type, value)) ?? "";
            Save();
        }

        public void AddSubtype(int subtypeCode, string subtypeName)
        {
            if (!HasSubtype) throw StoreError.Com(Data.Name + " has no subtype field");
            if (Data.Subtype(subtypeCode) != null) throw StoreError.Com(Data.Name + " already has subtype " + subtypeCode);
            Data.AddSubtype(subtypeCode, subtypeName);
            Save();
        }

        public void DeleteSubtype(int subtypeCode)
        {
            Data.Subtypes.Remove(SubtypeOf(subtypeCode));
            Save();
        }

        /// <summary>The stored domain of the given domain's name, whose type must be the field's.</summary>
        DomainData StoredDomainFor(FieldData f, IDomain domain)
        {
            var d = Store.FindDomain(domain.Name) ?? throw StoreError.Com("no domain " + domain.Name + " in the geodatabase");
            if (d.FieldType != f.Type)
                throw StoreError.Com("the domain " + d.Name + " (" + Xml.EnumText(d.FieldType, "esriFieldType") + ") does not fit the field " + f.Name + " (" + Xml.EnumText(f.Type, "esriFieldType") + ")");
            return d;
        }

        // ---- IClassSchemaEdit4
        public void AlterAliasName(string name) { Data.Alias = name; Save(); }
        public void AlterDomain(string fieldName, IDomain domain)
        {
            var f = FieldOf(fieldName);
            f.Domain = domain == null ? null : StoredDomainFor(f, domain).Name;
            Save();
        }
        public void AlterDefaultValue(string fieldName, object value)
        {
            var f = FieldOf(fieldName);
            f.Default = Values.Text(Values.To(f.Type, value));
            if (f.Default == "") f.Default = null;
            Save();
        }
        public void AlterFieldAliasName(string fieldName, string aliasName) { FieldOf(fieldName).Alias = aliasName; Save(); }

        public void AddGlobalID(string globalIDFieldName)
        {
            if (Data.Fields.Any(x => x.Type == esriFieldType.esriFieldTypeGlobalID)) throw StoreError.Com(Data.Name + " already has a GlobalID field");
            if (string.IsNullOrWhiteSpace(globalIDFieldName)) throw StoreError.Com("a field needs a name");
            if (Data.Field(globalIDFieldName) != null) throw StoreError.Com(Data.Name + " already has a field " + globalIDFieldName);
            var f = FieldData.Make(globalIDFieldName, esriFieldType.esriFieldTypeGlobalID);
            Data.Fields.Add(f);
            Data.FillSubtypes();
            foreach (var r in Data.Rows) r[f.Name] = Guid.NewGuid().ToString("B").ToUpperInvariant();
            Save();
        }

        string TrackingField(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return FieldOf(name).Name;
        }
        public string CreatedAtFieldName { set { Data.Tracking.CreatedAt = TrackingField(value); Data.Tracking.Enabled = true; Save(); } }
        public string CreatorFieldName { set { Data.Tracking.Creator = TrackingField(value); Data.Tracking.Enabled = true; Save(); } }
        public string EditedAtFieldName { set { Data.Tracking.EditedAt = TrackingField(value); Data.Tracking.Enabled = true; Save(); } }
        public string EditorFieldName { set { Data.Tracking.Editor = TrackingField(value); Data.Tracking.Enabled = true; Save(); } }
        public bool IsTimeInUTC { set { Data.Tracking.Utc = value; Save(); } }

        // ---- other properties
        public void ChangeSchemaLock(esriSchemaLock schemaLock) { SchemaLock = schemaLock; }
        public bool IsRegisteredAsVersioned => Data.Versioned;
        public string VersionedViewName => Data.VersionedView ?? "";
        public bool IsArchiving => Data.Archiving;
        public bool HasAttachments => Store.Relationships.Any(r => r.Attachment && Store.Same(r.Origin, Data.Name));
    }

    internal class Table : ObjectClassBase
    {
        internal Table(Workspace ws, ClassData data) : base(ws, data) { }
    }

    internal class FeatureClass : ObjectClassBase, IFeatureClass, IGeoDataset, INetworkClass
    {
        internal FeatureClass(Workspace ws, ClassData data) : base(ws, data) { }

        public int FeatureClassID => Data.Id;
        public esriGeometryType ShapeType => Data.ShapeField?.Geometry?.GeometryType ?? esriGeometryType.esriGeometryNull;
        public string ShapeFieldName => Data.ShapeField?.Name ?? "";
        public esriFeatureType FeatureType => Data.FeatureType;
        public int FeatureCount(IQueryFilter queryFilter) => RowCount(queryFilter);
        /// <summary>
        /// recycling is ignored: the matching rows are copied to a list at once, so rows added
        /// later are not seen and each NextFeature gives a new Feature object, unlike an ArcObjects
        /// recycling cursor, which reuses one object.
        /// </summary>
        public IFeatureCursor Search(IQueryFilter queryFilter, bool recycling) => new FeatureCursor(Data, Rows(queryFilter));

        /// <summary>Stores a new feature with the next object id and the default values.</summary>
        public IFeature CreateFeature()
        {
            // Unlike ArcObjects, where the new feature is written only when Store is called and
            // defaults are filled by IRowSubtypes.InitDefaultValues, this stub fills the defaults
            // and saves the row at once.
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in Data.Fields)
                if (f.Type != esriFieldType.esriFieldTypeOID) row[f.Name] = Values.To(f.Type, f.Default);
            if (Data.HasSubtypeField && Data.Subtype(Data.DefaultSubtype) != null)
            {
                row[Data.SubtypeField] = Values.To(Data.Field(Data.SubtypeField).Type, Data.DefaultSubtype);
                var st = Data.Subtype(Data.DefaultSubtype);
                foreach (var f in Data.Fields.Where(f => !Store.Same(f.Name, Data.SubtypeField) && f.Type != esriFieldType.esriFieldTypeOID))
                    row[f.Name] = Values.To(f.Type, Data.SubField(st, f).Default is string d && d != "" ? d : null);
            }
            var gid = Data.Fields.FirstOrDefault(f => f.Type == esriFieldType.esriFieldTypeGlobalID);
            if (gid != null) row[gid.Name] = Guid.NewGuid().ToString("B").ToUpperInvariant();
            Data.Rows.Add(row);
            Xml.NumberRows(Data);
            Save();
            return new Feature(Data, row);
        }

        public ISpatialReference SpatialReference =>
            (Data.Dataset != null ? Store.FindDataset(Data.Dataset)?.SR : Data.SR)?.ToObject() ?? new UnknownCoordinateSystem();

        public IGeometricNetwork GeometricNetwork => Ws.Wrap(Store.NetworkOf(Data.Name));
        public esriNetworkClassAncillaryRole NetworkAncillaryRole => Data.AncillaryRole;
    }

    /// <summary>A stored row. The label expression engines read it through Value.</summary>
    internal class Feature : IFeature
    {
        internal readonly ClassData Class;
        internal readonly Dictionary<string, object> Row;
        internal Feature(ClassData c, Dictionary<string, object> row) { Class = c; Row = row; }
        internal IEnumerable<string> FieldNames => Class.Fields.Select(f => f.Name);
        internal bool HasField(string name) => Class.Field(name) != null;
        internal object Value(string field)
        {
            var f = Class.Field(field) ?? throw StoreError.Com("no field " + field + " in " + Class.Name);
            return Row.TryGetValue(f.Name, out var v) ? v : null;
        }
    }

    internal class FeatureCursor : IFeatureCursor
    {
        readonly ClassData _c;
        readonly List<Dictionary<string, object>> _rows;
        int _i;
        internal FeatureCursor(ClassData c, IEnumerable<Dictionary<string, object>> rows) { _c = c; _rows = rows.ToList(); }
        public IFeature NextFeature() => _i < _rows.Count ? new Feature(_c, _rows[_i++]) : null;
    }

    internal class EnumSubtype : IEnumSubtype
    {
        readonly List<KeyValuePair<int, string>> _items;
        int _i;
        internal EnumSubtype(IEnumerable<KeyValuePair<int, string>> items) { _items = items.ToList(); }
        public void Reset() { _i = 0; }
        public string Next(out int subtypeCode)
        {
            if (_i >= _items.Count) { subtypeCode = 0; return null; }
            var kv = _items[_i++];
            subtypeCode = kv.Key;
            return kv.Value;
        }
    }

    public class QueryFilterClass : IQueryFilter
    {
        internal string Where;
        public string WhereClause { set { Where = value; } }
    }

    // ------------------------------------------------------------------ fields
    internal class Fields : IFields, IFieldsEdit, IIndexedField
    {
        internal readonly List<FieldData> List;
        readonly Store _store;
        internal Fields(List<FieldData> list, Store store) { List = list; _store = store; }

        public int FieldCount => List.Count;
        public IField get_Field(int index)
        {
            if (index < 0 || index >= List.Count) throw StoreError.Com("no field at index " + index);
            return new FieldClass(List[index], _store);
        }
        public IIndexedField Field => this;
        public IField this[int index] => get_Field(index);
        public int FindField(string name) => List.FindIndex(f => Store.Same(f.Name, name));
        public void AddField(IField field)
        {
            var d = FieldUtil.DataOf(field);
            if (FindField(d.Name) >= 0) throw StoreError.Com("the field collection already has a field " + d.Name);
            List.Add(d);
        }

        internal static List<FieldData> DataOf(IFields fields)
        {
            if (fields == null) return new List<FieldData>();
            if (fields is Fields f) return f.List;
            return Enumerable.Range(0, fields.FieldCount).Select(i => FieldUtil.DataOf(fields.get_Field(i))).ToList();
        }
    }

    internal static class FieldUtil
    {
        internal static FieldData DataOf(IField field) =>
            (field as FieldClass)?.Data ?? throw StoreError.Com("only fields made by the stand-in can be used");
    }

    public class FieldClass : IField, IFieldEdit
    {
        internal readonly FieldData Data;
        readonly Store _store;
        bool _lengthSet, _nullableSet;

        public FieldClass() { Data = FieldData.Make("", esriFieldType.esriFieldTypeSmallInteger); }
        internal FieldClass(FieldData data, Store store) { Data = data; _store = store; _lengthSet = _nullableSet = true; }

        public string Name { get => Data.Name; set => Data.Name = value ?? ""; }
        public string AliasName { get => Data.Alias ?? Data.Name; set => Data.Alias = value; }
        public esriFieldType Type
        {
            get => Data.Type;
            set
            {
                int length = Data.Length; bool nullable = Data.Nullable;
                Data.SetType(value);
                if (_lengthSet) Data.Length = length;
                if (_nullableSet) Data.Nullable = nullable;
            }
        }
        public int Length { get => Data.Length; set { Data.Length = value; _lengthSet = true; } }
        public int Precision { get => Data.Precision; set => Data.Precision = value; }
        public int Scale { get => Data.Scale; set => Data.Scale = value; }
        public bool IsNullable { get => Data.Nullable; set { Data.Nullable = value; _nullableSet = true; } }
        public bool Required => Data.Required;
        public bool Editable => Data.Editable;

        public IDomain Domain
        {
            get
            {
                if (Data.Domain == null) return null;
                var d = _store?.FindDomain(Data.Domain);
                if (d != null) return DomainUtil.Make(d.Clone());
                return Data.DetachedDomain;
            }
            set
            {
                Data.Domain = value?.Name;
                Data.DetachedDomain = value;
            }
        }

        public object DefaultValue
        {
            get => string.IsNullOrEmpty(Data.Default) ? null : Values.To(Data.Type, Data.Default);
            set { Data.Default = Values.Text(value); if (Data.Default == "") Data.Default = null; }
        }

        public IGeometryDef GeometryDef => Data.Geometry == null ? null : new GeometryDef(Data.Geometry);
    }

    internal class GeometryDef : IGeometryDef, IGeometryDefEdit
    {
        internal readonly GeometryDefData Data;
        internal GeometryDef(GeometryDefData data) { Data = data; }
        public esriGeometryType GeometryType { set => Data.GeometryType = value; }
        public bool HasM { get => Data.HasM; set => Data.HasM = value; }
        public bool HasZ { get => Data.HasZ; set => Data.HasZ = value; }
        public ISpatialReference SpatialReference { set => Data.SR = SpatialRefData.From(value); }
    }

    internal class Indexes : IIndexes
    {
        readonly ClassData _c;
        readonly Store _store;
        internal Indexes(ClassData c, Store store) { _c = c; _store = store; }
        public int IndexCount => _c?.Indexes.Count ?? 0;
        public IIndex get_Index(int index)
        {
            if (_c == null || index < 0 || index >= _c.Indexes.Count) throw StoreError.Com("no index at " + index);
            return new Index(_c, _c.Indexes[index], _store);
        }
    }

    internal class Index : IIndex
    {
        readonly ClassData _c;
        readonly IndexData _d;
        readonly Store _store;
        internal Index(ClassData c, IndexData d, Store store) { _c = c; _d = d; _store = store; }
        public string Name => _d.Name;
        public bool IsUnique => _d.Unique;
        public bool IsAscending => _d.Ascending;
        public IFields Fields => new Fields(_d.Fields.Select(n => (_c.Field(n) ?? FieldData.Make(n, esriFieldType.esriFieldTypeString)).Clone()).ToList(), _store);
    }

    public class FieldChecker : IFieldChecker
    {
        public IWorkspace ValidateWorkspace { set { } }
        /// <summary>The fields are returned as given, with no errors.</summary>
        public void Validate(IFields fields, out IEnumFieldError errors, out IFields fixedFields)
        {
            // ArcObjects' FieldChecker reports invalid field names, such as reserved words, and
            // renames them for the workspace set through ValidateWorkspace. This stub ignores that
            // workspace and checks nothing.
            errors = new EnumFieldError();
            fixedFields = fields;
        }
    }

    public class ObjectClassDescription : IObjectClassDescription
    {
        public IFields RequiredFields => new Fields(new List<FieldData> { FieldData.Make("OBJECTID", esriFieldType.esriFieldTypeOID) }, null);
    }

    public class FeatureClassDescription : IObjectClassDescription, IFeatureClassDescription
    {
        public IFields RequiredFields
        {
            get
            {
                var shape = FieldData.Make("SHAPE", esriFieldType.esriFieldTypeGeometry);
                shape.Geometry.GeometryType = esriGeometryType.esriGeometryPolygon;
                return new Fields(new List<FieldData> { FieldData.Make("OBJECTID", esriFieldType.esriFieldTypeOID), shape }, null);
            }
        }
        public string ShapeFieldName => "SHAPE";
    }

    // ------------------------------------------------------------------ domains
    internal static class DomainUtil
    {
        internal static IDomain Make(DomainData d) => d.Coded ? (IDomain)new CodedValueDomain(d) : new RangeDomain(d);

        internal static DomainData DataOf(IDomain domain) =>
            (domain as CodedValueDomain)?.Data ?? (domain as RangeDomain)?.Data ?? throw StoreError.Com("only domains made by the stand-in can be used");

        /// <summary>Puts the codes or the range into the domain's field type and checks them.</summary>
        internal static void Validate(DomainData d)
        {
            if (d.Coded)
            {
                foreach (var c in d.Codes) c.Value = Values.To(d.FieldType, c.Value);
                var dup = d.Codes.GroupBy(c => Values.Text(c.Value)).FirstOrDefault(g => g.Count() > 1);
                if (dup != null) throw StoreError.Com("the domain " + d.Name + " has the code " + dup.Key + " twice");
            }
            else
            {
                d.Min = Values.To(d.FieldType, d.Min);
                d.Max = Values.To(d.FieldType, d.Max);
                if (d.Min is IComparable a && d.Max != null && a.CompareTo(d.Max) > 0)
                    throw StoreError.Com("the range domain " + d.Name + " has a minimum above its maximum");
            }
        }

        internal static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string) return string.CompareOrdinal(Values.Text(a), Values.Text(b));
            if (a is DateTime da && b is DateTime db) return da.CompareTo(db);
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }
    }

    public class CodedValueDomain : IDomain, ICodedValueDomain2
    {
        internal readonly DomainData Data;
        public CodedValueDomain() { Data = new DomainData { Coded = true }; }
        internal CodedValueDomain(DomainData d) { Data = d; }

        public string Owner => Data.Owner;
        public string Name { get => Data.Name; set => Data.Name = value ?? ""; }
        public esriFieldType FieldType { get => Data.FieldType; set => Data.FieldType = value; }
        public string Description { get => Data.Description; set => Data.Description = value ?? ""; }

        public int CodeCount => Data.Codes.Count;
        CodeData At(int i) => i >= 0 && i < Data.Codes.Count ? Data.Codes[i] : throw StoreError.Com("no code at index " + i);
        public object get_Value(int index) { var v = At(index).Value; try { return Values.To(Data.FieldType, v); } catch { return v; } }
        public string get_Name(int index) => At(index).Name;

        public void AddCode(object value, string name)
        {
            if (value == null || value is DBNull) throw StoreError.Com("a code cannot be null");
            if (Data.Codes.Any(c => Values.Equal(c.Value, value))) throw StoreError.Com("the domain " + Data.Name + " already has the code " + Values.Text(value));
            Data.Codes.Add(new CodeData { Value = value, Name = name ?? "" });
        }

        public void DeleteCode(object value)
        {
            var c = Data.Codes.FirstOrDefault(x => Values.Equal(x.Value, value)) ?? throw StoreError.Com("the domain " + Data.Name + " has no code " + Values.Text(value));
            Data.Codes.Remove(c);
        }

        public void SortByValue(bool descending)
        {
            var sorted = Data.Codes.OrderBy(c => { try { return Values.To(Data.FieldType, c.Value); } catch { return c.Value; } }, Comparer<object>.Create(DomainUtil.Compare)).ToList();
            if (descending) sorted.Reverse();
            Data.Codes.Clear(); Data.Codes.AddRange(sorted);
        }

        public void SortByName(bool descending)
        {
            var sorted = Data.Codes.OrderBy(c => c.Name, StringComparer.InvariantCulture).ToList();
            if (descending) sorted.Reverse();
            Data.Codes.Clear(); Data.Codes.AddRange(sorted);
        }
    }

    public class RangeDomain : IDomain, IRangeDomain
    {
        internal readonly DomainData Data;
        public RangeDomain() { Data = new DomainData { Coded = false, FieldType = esriFieldType.esriFieldTypeDouble }; }
        internal RangeDomain(DomainData d) { Data = d; }

        public string Owner => Data.Owner;
        public string Name { get => Data.Name; set => Data.Name = value ?? ""; }
        public esriFieldType FieldType { get => Data.FieldType; set => Data.FieldType = value; }
        public string Description { get => Data.Description; set => Data.Description = value ?? ""; }
        public object MinValue { get { try { return Values.To(Data.FieldType, Data.Min); } catch { return Data.Min; } } set => Data.Min = value; }
        public object MaxValue { get { try { return Values.To(Data.FieldType, Data.Max); } catch { return Data.Max; } } set => Data.Max = value; }
    }

    // ------------------------------------------------------------------ relationship classes
    internal class RelationshipClass : IDataset, IRelationshipClass, IRelationshipClass3, ITable
    {
        readonly Workspace _ws;
        internal readonly RelData Data;
        internal RelationshipClass(Workspace ws, RelData data) { _ws = ws; Data = data; }

        public IWorkspace Workspace => _ws;
        public string Name => Data.Name;
        public IEnumDataset Subsets => new EnumDataset(Enumerable.Empty<IDataset>());
        public IName FullName => _ws.NameOf(Data);
        public void Delete()
        {
            if (!_ws.Store.Relationships.Remove(Data)) throw StoreError.Com(Data.Name + " no longer exists");
            _ws.Store.Save();
        }

        public IObjectClass OriginClass => (IObjectClass)_ws.Wrap(_ws.Store.FindClass(Data.Origin));
        public IObjectClass DestinationClass => (IObjectClass)_ws.Wrap(_ws.Store.FindClass(Data.Destination));
        public string ForwardPathLabel => Data.ForwardLabel;
        public string BackwardPathLabel => Data.BackwardLabel;
        public esriRelCardinality Cardinality => Data.Cardinality;
        public esriRelNotification Notification => Data.Notification;
        public bool IsComposite => Data.Composite;
        public bool IsAttributed => Data.Attributed;
        public string OriginPrimaryKey => Data.OriginPK;
        public string OriginForeignKey => Data.OriginFK;
        public string DestinationPrimaryKey => Data.DestPK;
        public string DestinationForeignKey => Data.DestFK;
        public bool IsAttachmentRelationship => Data.Attachment;

        // the table of an attributed relationship class: its own fields, no rows
        public IFields Fields => new Fields(Data.Fields.Select(f => f.Clone()).ToList(), _ws.Store);
        public object Extension => null;
        public IIndexes Indexes => new Indexes(null, _ws.Store);
        public UID CLSID => new UIDClass { Value = "esriGeoDatabase.Object" };
        public UID EXTCLSID => null;
        public bool HasOID => Data.Fields.Any(f => f.Type == esriFieldType.esriFieldTypeOID);
        public void AddField(IField field)
        {
            var f = FieldUtil.DataOf(field).Clone();
            if (Data.Fields.Any(x => Store.Same(x.Name, f.Name))) throw StoreError.Com(Data.Name + " already has a field " + f.Name);
            Data.Fields.Add(f);
            _ws.Store.Save();
        }
        public void DeleteField(IField field)
        {
            if (Data.Fields.RemoveAll(x => Store.Same(x.Name, FieldUtil.DataOf(field).Name)) == 0) throw StoreError.Com("no field " + FieldUtil.DataOf(field).Name + " in " + Data.Name);
            _ws.Store.Save();
        }
        /// <summary>
        /// This stub always gives 0, even for an attributed relationship class, whose ArcObjects
        /// table holds a row per relationship.
        /// </summary>
        public int RowCount(IQueryFilter queryFilter) => 0;
    }

    // ------------------------------------------------------------------ feature datasets
    internal class FeatureDataset : IFeatureDataset, IGeoDataset, IFeatureClassContainer, INetworkCollection, IRelationshipClassContainer, IDatasetContainer
    {
        readonly Workspace _ws;
        internal readonly FeatureDatasetData Data;
        internal FeatureDataset(Workspace ws, FeatureDatasetData data) { _ws = ws; Data = data; }
        Store Store => _ws.Store;

        public IWorkspace Workspace => _ws;
        public string Name => Data.Name;
        IEnumerable<ClassData> MyClasses => Store.Classes.Where(c => Store.Same(c.Dataset, Data.Name));

        /// <summary>Its feature classes, then its relationship classes.</summary>
        public IEnumDataset Subsets => new EnumDataset(MyClasses.Select(c => (IDataset)_ws.Wrap(c))
            .Concat(Store.Relationships.Where(r => Store.Same(r.Dataset, Data.Name)).Select(r => (IDataset)_ws.Wrap(r))));
        public IName FullName => _ws.NameOf(Data);

        /// <summary>Deletes the dataset with its networks, classes and relationship classes.</summary>
        public void Delete()
        {
            if (!Store.Datasets.Contains(Data)) throw StoreError.Com(Data.Name + " no longer exists");
            Store.Networks.RemoveAll(n => Store.Same(n.Dataset, Data.Name));
            var names = MyClasses.Select(c => c.Name).ToList();
            Store.Relationships.RemoveAll(r => Store.Same(r.Dataset, Data.Name) || names.Any(n => Store.Same(n, r.Origin) || Store.Same(n, r.Destination)));
            Store.Classes.RemoveAll(c => Store.Same(c.Dataset, Data.Name));
            Store.Datasets.Remove(Data);
            Store.Save();
        }

        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extclsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
            => (IFeatureClass)_ws.Wrap(_ws.CreateClass(name, Data.Name, fields, true, featureType, shapeFieldName, clsid, extclsid));

        public ISpatialReference SpatialReference => Data.SR.ToObject();

        public int ClassCount => MyClasses.Count();
        public IFeatureClass get_Class(int index)
        {
            var list = MyClasses.ToList();
            if (index < 0 || index >= list.Count) throw StoreError.Com("no class at index " + index + " in " + Data.Name);
            return (IFeatureClass)_ws.Wrap(list[index]);
        }
        public IFeatureClass get_ClassByID(int classID) =>
            (IFeatureClass)_ws.Wrap(MyClasses.FirstOrDefault(c => c.Id == classID) ?? throw StoreError.Com("no class with id " + classID + " in " + Data.Name));
        public IEnumFeatureClass Classes => new EnumFeatureClass(MyClasses.Select(c => (IFeatureClass)_ws.Wrap(c)));

        public IGeometricNetwork get_GeometricNetwork(int index)
        {
            var nets = Store.Networks.Where(n => Store.Same(n.Dataset, Data.Name)).ToList();
            if (index < 0 || index >= nets.Count) throw StoreError.Com("no geometric network at index " + index + " in " + Data.Name);
            return _ws.Wrap(nets[index]);
        }

        public IRelationshipClass CreateRelationshipClass(string relClassName, IObjectClass originClass, IObjectClass destinationClass,
            string forwardLabel, string backwardLabel, esriRelCardinality cardinality, esriRelNotification notification,
            bool isComposite, bool isAttributed, IFields relAttrFields, string originPrimaryKey, string destPrimaryKey,
            string originForeignKey, string destForeignKey)
            => _ws.CreateRelationship(Data.Name, relClassName, originClass, destinationClass, forwardLabel, backwardLabel, cardinality, notification,
                isComposite, isAttributed, relAttrFields, originPrimaryKey, destPrimaryKey, originForeignKey, destForeignKey);

        public void AddDataset(IDataset dataset) => _ws.MoveClass(dataset, Data);
    }

    // ------------------------------------------------------------------ geometric networks
    internal class GeometricNetwork : IGeometricNetwork, IDataset, IFeatureClassContainer
    {
        readonly Workspace _ws;
        internal readonly NetworkData Data;
        internal GeometricNetwork(Workspace ws, NetworkData data) { _ws = ws; Data = data; }
        Store Store => _ws.Store;

        public IWorkspace Workspace => _ws;
        public string Name => Data.Name;
        public IEnumDataset Subsets => new EnumDataset(MyClasses.Select(c => (IDataset)_ws.Wrap(c)));
        public IName FullName => _ws.NameOf(Data);
        public void Delete() => throw StoreError.Com("the stand-in cannot delete a geometric network");

        List<ClassData> MyClasses => Data.Classes.Select(n => Store.FindClass(n)).Where(c => c != null).ToList();
        int Id(string cls) => Store.FindClass(cls)?.Id ?? -1;

        string Member(int id)
        {
            var c = Store.FindClass(id);
            if (c == null || !Data.Has(c.Name)) throw StoreError.Com("class id " + id + " is not a class of the network " + Data.Name);
            return c.Name;
        }

        /// <summary>A rule's edges must be edge classes and its junctions junction classes.</summary>
        string Member(int id, bool edge)
        {
            var c = Store.FindClass(Member(id));
            if ((c.FeatureType == esriFeatureType.esriFTSimpleEdge || c.FeatureType == esriFeatureType.esriFTComplexEdge) != edge)
                throw StoreError.Com(c.Name + " is not " + (edge ? "an edge" : "a junction") + " class of the network " + Data.Name);
            return c.Name;
        }

        public IFeatureDataset FeatureDataset => _ws.Wrap(Store.FindDataset(Data.Dataset));
        public IEnumFeatureClass get_ClassesByType(esriFeatureType featureType) =>
            new EnumFeatureClass(MyClasses.Where(c => c.FeatureType == featureType).Select(c => (IFeatureClass)_ws.Wrap(c)));
        public IFeatureClass OrphanJunctionFeatureClass =>
            string.IsNullOrEmpty(Data.OrphanJunction) ? null : (IFeatureClass)_ws.Wrap(Store.FindClass(Data.OrphanJunction));

        public int ClassCount => MyClasses.Count;
        public IFeatureClass get_Class(int index)
        {
            var list = MyClasses;
            if (index < 0 || index >= list.Count) throw StoreError.Com("no class at index " + index + " in " + Data.Name);
            return (IFeatureClass)_ws.Wrap(list[index]);
        }
        public IFeatureClass get_ClassByID(int classID) =>
            (IFeatureClass)_ws.Wrap(MyClasses.FirstOrDefault(c => c.Id == classID) ?? throw StoreError.Com("no class with id " + classID + " in " + Data.Name));
        public IEnumFeatureClass Classes => new EnumFeatureClass(MyClasses.Select(c => (IFeatureClass)_ws.Wrap(c)));

        IRule Make(EdgeRuleData r)
        {
            var e = new EdgeConnectivityRuleClass
            {
                FromEdgeClassID = Id(r.FromClass), FromEdgeSubtypeCode = r.FromSubtype,
                ToEdgeClassID = Id(r.ToClass), ToEdgeSubtypeCode = r.ToSubtype,
                DefaultJunctionClassID = r.DefaultClass == null ? -1 : Id(r.DefaultClass), DefaultJunctionSubtypeCode = r.DefaultSubtype,
            };
            foreach (var j in r.Junctions) e.AddJunction(Id(j.Class), j.Subtype);
            e.Source = r;
            return e;
        }

        IRule Make(JunctionRuleData r) => new JunctionConnectivityRuleClass
        {
            EdgeClassID = Id(r.EdgeClass), EdgeSubtypeCode = r.EdgeSubtype, JunctionClassID = Id(r.JunctionClass), JunctionSubtypeCode = r.JunctionSubtype,
            EdgeMinimumCardinality = r.EdgeMin, EdgeMaximumCardinality = r.EdgeMax,
            JunctionMinimumCardinality = r.JunctionMin, JunctionMaximumCardinality = r.JunctionMax, DefaultJunction = r.Default, Source = r,
        };

        /// <summary>Edge rules, then junction rules, in stored order.</summary>
        public IEnumRule Rules => new EnumRule(Data.EdgeRules.Select(Make).Concat(Data.JunctionRules.Select(Make)));

        /// <summary>The rules that name the class and subtype anywhere: as either edge, as an
        /// allowed or default junction, or as the edge or junction of a junction rule.</summary>
        public IEnumRule get_RulesByClassAndSubtype(int classID, int subtypeCode)
        {
            string cls = Store.FindClass(classID)?.Name;
            bool Is(string c, int st) => cls != null && Store.Same(c, cls) && st == subtypeCode;
            return new EnumRule(Data.EdgeRules.Where(r => Is(r.FromClass, r.FromSubtype) || Is(r.ToClass, r.ToSubtype) || r.Junctions.Any(j => Is(j.Class, j.Subtype)))
                .Select(Make)
                .Concat(Data.JunctionRules.Where(r => Is(r.EdgeClass, r.EdgeSubtype) || Is(r.JunctionClass, r.JunctionSubtype)).Select(Make)));
        }

        public void AddRule(IRule rule)
        {
            switch (rule)
            {
                case EdgeConnectivityRuleClass e:
                    var er = new EdgeRuleData
                    {
                        FromClass = Member(e.FromEdgeClassID, true), FromSubtype = e.FromEdgeSubtypeCode,
                        ToClass = Member(e.ToEdgeClassID, true), ToSubtype = e.ToEdgeSubtypeCode,
                        DefaultClass = e.DefaultJunctionClassID < 0 ? null : Member(e.DefaultJunctionClassID, false), DefaultSubtype = e.DefaultJunctionSubtypeCode,
                    };
                    for (int i = 0; i < e.JunctionCount; i++) er.Junctions.Add(new JunctionRef { Class = Member(e.get_JunctionClassID(i), false), Subtype = e.get_JunctionSubtypeCode(i) });
                    Data.EdgeRules.Add(er);
                    e.Source = er;
                    break;
                case JunctionConnectivityRuleClass j:
                    var jr = new JunctionRuleData
                    {
                        EdgeClass = Member(j.EdgeClassID, true), EdgeSubtype = j.EdgeSubtypeCode, JunctionClass = Member(j.JunctionClassID, false), JunctionSubtype = j.JunctionSubtypeCode,
                        EdgeMin = j.EdgeMinimumCardinality, EdgeMax = j.EdgeMaximumCardinality,
                        JunctionMin = j.JunctionMinimumCardinality, JunctionMax = j.JunctionMaximumCardinality, Default = j.DefaultJunction,
                    };
                    Data.JunctionRules.Add(jr);
                    j.Source = jr;
                    break;
                default: throw StoreError.Com("only edge and junction connectivity rules can be added");
            }
            Store.Save();
        }

        public void DeleteRule(IConnectivityRule rule)
        {
            bool removed =
                rule is EdgeConnectivityRuleClass e && e.Source != null && Data.EdgeRules.Remove(e.Source) ||
                rule is JunctionConnectivityRuleClass j && j.Source != null && Data.JunctionRules.Remove(j.Source);
            if (!removed) throw StoreError.Com("the rule is not a rule of the network " + Data.Name);
            Store.Save();
        }
    }

    public class EdgeConnectivityRuleClass : IEdgeConnectivityRule
    {
        internal EdgeRuleData Source;
        readonly List<KeyValuePair<int, int>> _junctions = new List<KeyValuePair<int, int>>();

        public int FromEdgeClassID { get; set; }
        public int FromEdgeSubtypeCode { get; set; }
        public int ToEdgeClassID { get; set; }
        public int ToEdgeSubtypeCode { get; set; }
        public int DefaultJunctionClassID { get; set; } = -1;
        public int DefaultJunctionSubtypeCode { get; set; }
        public int JunctionCount => _junctions.Count;
        public void AddJunction(int junctionClassID, int subtypeCode) => _junctions.Add(new KeyValuePair<int, int>(junctionClassID, subtypeCode));
        public int get_JunctionClassID(int index) => _junctions[index].Key;
        public int get_JunctionSubtypeCode(int index) => _junctions[index].Value;
    }

    public class JunctionConnectivityRuleClass : IJunctionConnectivityRule2
    {
        internal JunctionRuleData Source;
        public int EdgeClassID { get; set; }
        public int EdgeSubtypeCode { get; set; }
        public int JunctionClassID { get; set; }
        public int JunctionSubtypeCode { get; set; }
        public int EdgeMinimumCardinality { get; set; }
        public int EdgeMaximumCardinality { get; set; }
        public int JunctionMinimumCardinality { get; set; }
        public int JunctionMaximumCardinality { get; set; }
        public bool DefaultJunction { get; set; }
    }
}
