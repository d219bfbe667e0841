// Stand-in for ESRI ArcObjects (geodatabase workspaces): the workspace factories, the workspace over
// a store (Store.cs), dataset names and the enumerators.
//
// Workspaces: a FileGDB workspace is a folder "*.gdb" holding geodatabase.xml; an Access workspace
// is a "*.mdb" file that is the store XML; an in-memory workspace keeps no file.
// An SDE workspace is a text "*.sde" connection file of NAME=VALUE lines, e.g.
//     DBCLIENT=sqlserver
//     INSTANCE=sde:sqlserver:gisserver
//     DB_CONNECTION_PROPERTIES=gisserver
//     AUTHENTICATION_MODE=DBMS
//     USER=GIS
//     STORE=electric.xml
// Any names may appear; empty lines and lines starting with # are skipped. STORE names the store
// XML file (relative to the .sde file's folder unless rooted) and must exist. In an SDE store the
// dataset names are owner-qualified (GIS.POLE); new datasets are qualified with USER, which is also
// the ConnectedUser and the owner of new domains. DBCLIENT=sqlserver gives the SQL Server DBMS.
// ReadConnectionPropertiesFromFile gives every NAME=VALUE line but STORE, in file order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal class Workspace : IWorkspace, IWorkspace2, IFeatureWorkspace, IWorkspaceDomains2, ISQLSyntax, IWorkspaceEdit, IDatasetContainer
    {
        internal readonly Store Store;
        internal readonly string User;       // SDE connected user; null elsewhere
        readonly string _path;
        readonly esriWorkspaceType _type;
        readonly Dictionary<object, object> _wrappers = new Dictionary<object, object>();
        string _editSnapshot, _operationSnapshot;
        bool _editing;

        internal Workspace(Store store, string path, esriWorkspaceType type, string user)
        {
            Store = store; _path = path ?? ""; _type = type; User = string.IsNullOrEmpty(user) ? null : user;
        }

        public string PathName => _path;
        public esriWorkspaceType Type => _type;

        // ---- names
        internal static string Unqualified(string name) { int i = (name ?? "").LastIndexOf('.'); return i < 0 ? name : name.Substring(i + 1); }
        internal string Qualify(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw StoreError.Com("a dataset needs a name");
            return User != null && !name.Contains(".") ? User + "." + name : name;
        }

        /// <summary>Finds by the stored name; an unqualified name is tried as USER.name and then
        /// against the unqualified stored names; a qualified name also by its last part.</summary>
        internal T Resolve<T>(IEnumerable<T> items, Func<T, string> nameOf, string name) where T : class
        {
            if (string.IsNullOrEmpty(name)) return null;
            var list = items.ToList();
            return list.FirstOrDefault(x => Store.Same(nameOf(x), name))
                ?? (User != null && !name.Contains(".") ? list.FirstOrDefault(x => Store.Same(nameOf(x), User + "." + name)) : null)
                ?? list.FirstOrDefault(x => Store.Same(Unqualified(nameOf(x)), Unqualified(name)));
        }

        internal ClassData ResolveClass(string name) => Resolve(Store.Classes, c => c.Name, name);

        // ---- wrappers (one per stored item, so repeated opens give the same object)
        T Wrap<T>(object data, Func<T> make) where T : class
        {
            if (data == null) return null;
            if (_wrappers.TryGetValue(data, out var w)) return (T)w;
            var n = make();
            _wrappers[data] = n;
            return n;
        }
        internal ObjectClassBase Wrap(ClassData c) => Wrap<ObjectClassBase>(c, () => c.IsFeatureClass ? new FeatureClass(this, c) : new Table(this, c));
        internal FeatureDataset Wrap(FeatureDatasetData d) => Wrap(d, () => new FeatureDataset(this, d));
        internal RelationshipClass Wrap(RelData r) => Wrap(r, () => new RelationshipClass(this, r));
        internal GeometricNetwork Wrap(NetworkData n) => Wrap(n, () => new GeometricNetwork(this, n));

        internal IName NameOf(object data)
        {
            switch (data)
            {
                case FeatureDatasetData d: return new FeatureDatasetName(this, d.Name);
                case ClassData c: return new TableName(this, c.Name, c.IsFeatureClass ? esriDatasetType.esriDTFeatureClass : esriDatasetType.esriDTTable);
                case RelData r: return new RelationshipClassName(this, r.Name);
                case NetworkData n: return new DatasetName(this, n.Name, esriDatasetType.esriDTAny);
                default: throw StoreError.Com("no name for " + data);
            }
        }

        internal object OpenData(object data)
        {
            switch (data)
            {
                case FeatureDatasetData d: return Wrap(d);
                case ClassData c: return Wrap(c);
                case RelData r: return Wrap(r);
                case NetworkData n: return Wrap(n);
                default: return null;
            }
        }

        /// <summary>Top-level items of a type: feature datasets, then feature classes and tables,
        /// then relationship classes outside feature datasets.</summary>
        IEnumerable<object> RootItems(esriDatasetType type)
        {
            bool any = type == esriDatasetType.esriDTAny;
            if (any || type == esriDatasetType.esriDTFeatureDataset) foreach (var d in Store.Datasets) yield return d;
            foreach (var c in Store.Classes.Where(c => c.Dataset == null))
                if (any || (type == esriDatasetType.esriDTFeatureClass && c.IsFeatureClass) || (type == esriDatasetType.esriDTTable && !c.IsFeatureClass))
                    yield return c;
            if (any || type == esriDatasetType.esriDTRelationshipClass) foreach (var r in Store.Relationships.Where(r => r.Dataset == null)) yield return r;
        }

        public IEnumDatasetName get_DatasetNames(esriDatasetType type) => new EnumDatasetName(RootItems(type).Select(x => (IDatasetName)NameOf(x)));
        public IEnumDataset get_Datasets(esriDatasetType type) => new EnumDataset(RootItems(type).Select(x => (IDataset)OpenData(x)));

        // ---- SQL
        static readonly Regex UpdateSql = new Regex(@"^\s*UPDATE\s+(?<t>[^\s]+)\s+SET\s+(?<a>[^\s=]+)\s*=\s*(?<b>[^\s=;]+)\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>Only "UPDATE table SET a = b" (copying column b into column a of every stored
        /// row; the table may be named by its versioned view) is understood; anything else throws.</summary>
        public void ExecuteSQL(string sql)
        {
            var m = UpdateSql.Match(sql ?? "");
            if (!m.Success) throw StoreError.Com("the stand-in only executes UPDATE <table> SET <column> = <column>: " + sql);
            string t = m.Groups["t"].Value;
            var c = ResolveClass(t) ?? Resolve(Store.Classes.Where(x => x.Versioned && !string.IsNullOrEmpty(x.VersionedView)), x => x.VersionedView, t)
                ?? throw StoreError.Com("no table " + t + " for: " + sql);
            var to = c.Field(m.Groups["a"].Value) ?? throw StoreError.Com("no column " + m.Groups["a"].Value + " in " + c.Name);
            var from = c.Field(m.Groups["b"].Value) ?? throw StoreError.Com("no column " + m.Groups["b"].Value + " in " + c.Name);
            if (!to.Editable || to.Type == esriFieldType.esriFieldTypeOID) throw StoreError.Com("column " + to.Name + " cannot be updated");
            var values = c.Rows.Select(r => Values.To(to.Type, r.TryGetValue(from.Name, out var v) ? v : null)).ToList();
            if (!to.Nullable && values.Any(v => v == null)) throw StoreError.Com("column " + to.Name + " does not allow nulls");
            for (int i = 0; i < c.Rows.Count; i++) c.Rows[i][to.Name] = values[i];
            Store.Save();
        }

        public void ParseTableName(string fullName, out string dbName, out string ownerName, out string tableName)
        {
            var parts = (fullName ?? "").Split('.');
            dbName = ""; ownerName = "";
            tableName = parts[parts.Length - 1];
            if (parts.Length == 2) ownerName = parts[0];
            else if (parts.Length >= 3) { dbName = parts[0]; ownerName = string.Join(".", parts.Skip(1).Take(parts.Length - 2)); }
        }

        // ---- feature workspace
        public ITable OpenTable(string name) => (ITable)Wrap(ResolveClass(name) ?? throw StoreError.Com("no table or feature class " + name));

        public IFeatureClass OpenFeatureClass(string name)
        {
            var c = ResolveClass(name);
            if (c == null || !c.IsFeatureClass) throw StoreError.Com("no feature class " + name);
            return (IFeatureClass)Wrap(c);
        }

        public IFeatureDataset OpenFeatureDataset(string name) =>
            Wrap(Resolve(Store.Datasets, d => d.Name, name) ?? throw StoreError.Com("no feature dataset " + name));

        public IRelationshipClass OpenRelationshipClass(string name) =>
            Wrap(Resolve(Store.Relationships, r => r.Name, name) ?? throw StoreError.Com("no relationship class " + name));

        public IFeatureDataset CreateFeatureDataset(string name, ISpatialReference spatialReference)
        {
            name = Qualify(name);
            if (Store.NameTaken(name)) throw StoreError.Com(name + " already exists");
            var d = new FeatureDatasetData { Name = name, SR = SpatialRefData.From(spatialReference) ?? new SpatialRefData() };
            Store.Datasets.Add(d);
            Store.Save();
            return Wrap(d);
        }

        /// <summary>
        /// configKeyword is ignored in this stub. In an ArcObjects enterprise geodatabase, the
        /// keyword selects the storage parameters of the new class.
        /// </summary>
        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extclsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
            => (IFeatureClass)Wrap(CreateClass(name, null, fields, true, featureType, shapeFieldName, clsid, extclsid));

        /// <summary>
        /// configKeyword is ignored here as well, unlike in ArcObjects, where it selects the
        /// storage parameters of the new table.
        /// </summary>
        public ITable CreateTable(string name, IFields fields, UID clsid, UID extclsid, string configKeyword)
            => (ITable)Wrap(CreateClass(name, null, fields, false, esriFeatureType.esriFTSimple, null, clsid, extclsid));

        internal ClassData CreateClass(string name, string dataset, IFields fields, bool isFeatureClass, esriFeatureType featureType, string shapeFieldName, UID clsid, UID extclsid)
        {
            name = Qualify(name);
            if (Store.NameTaken(name)) throw StoreError.Com(name + " already exists");
            var c = new ClassData
            {
                Name = name, Dataset = dataset, IsFeatureClass = isFeatureClass, FeatureType = featureType,
                Clsid = clsid?.Value?.ToString(), ExtClsid = extclsid?.Value?.ToString(), Id = Store.NextClassId(),
            };
            foreach (var f in Fields.DataOf(fields))
            {
                if (string.IsNullOrWhiteSpace(f.Name)) throw StoreError.Com("a field of " + name + " has no name");
                if (c.Field(f.Name) != null) throw StoreError.Com(name + " would have two fields named " + f.Name);
                if (f.Domain != null && Store.FindDomain(f.Domain) == null) throw StoreError.Com("no domain " + f.Domain);
                var copy = f.Clone();
                copy.DetachedDomain = null;
                c.Fields.Add(copy);
            }
            if (c.OidField == null) c.Fields.Insert(0, FieldData.Make("OBJECTID", esriFieldType.esriFieldTypeOID));
            if (isFeatureClass)
            {
                var shape = c.ShapeField;
                if (shape == null) throw StoreError.Com("feature class " + name + " needs a Geometry field");
                if (!string.IsNullOrEmpty(shapeFieldName) && !Store.Same(shape.Name, shapeFieldName))
                    throw StoreError.Com("the shape field " + shapeFieldName + " of " + name + " is not its Geometry field");
                if (dataset == null) c.SR = shape.Geometry?.SR?.Clone() ?? new SpatialRefData();
                if (shape.Geometry != null) shape.Geometry.SR = null;
                if (featureType == esriFeatureType.esriFTAnnotation) c.Anno = new AnnoData();
            }
            else
            {
                if (c.ShapeField != null) throw StoreError.Com("table " + name + " cannot have a Geometry field");
                c.FeatureType = esriFeatureType.esriFTSimple;
            }
            Store.Classes.Add(c);
            Store.Save();
            return c;
        }

        public IRelationshipClass CreateRelationshipClass(string relClassName, IObjectClass originClass, IObjectClass destinationClass,
            string forwardLabel, string backwardLabel, esriRelCardinality cardinality, esriRelNotification notification,
            bool isComposite, bool isAttributed, IFields relAttrFields, string originPrimaryKey, string destPrimaryKey,
            string originForeignKey, string destForeignKey)
            => CreateRelationship(null, relClassName, originClass, destinationClass, forwardLabel, backwardLabel, cardinality, notification,
                isComposite, isAttributed, relAttrFields, originPrimaryKey, destPrimaryKey, originForeignKey, destForeignKey);

        internal RelationshipClass CreateRelationship(string dataset, string name, IObjectClass originClass, IObjectClass destinationClass,
            string forwardLabel, string backwardLabel, esriRelCardinality cardinality, esriRelNotification notification,
            bool isComposite, bool isAttributed, IFields relAttrFields, string originPrimaryKey, string destPrimaryKey,
            string originForeignKey, string destForeignKey)
        {
            name = Qualify(name);
            if (Store.NameTaken(name)) throw StoreError.Com(name + " already exists");
            var o = Mine(originClass, "origin");
            var d = Mine(destinationClass, "destination");
            void Key(ClassData c, string field, string what)
            {
                if (!string.IsNullOrEmpty(field) && c.Field(field) == null) throw StoreError.Com("the " + what + " " + field + " is not a field of " + c.Name);
            }
            Key(o, originPrimaryKey, "origin primary key");
            Key(isAttributed ? o : d, isAttributed ? null : originForeignKey, "origin foreign key");
            Key(d, destPrimaryKey, "destination primary key");
            var r = new RelData
            {
                Name = name, Origin = o.Name, Destination = d.Name, Dataset = dataset,
                ForwardLabel = forwardLabel ?? "", BackwardLabel = backwardLabel ?? "",
                Cardinality = cardinality, Notification = notification, Composite = isComposite, Attributed = isAttributed,
                OriginPK = originPrimaryKey ?? "", DestPK = destPrimaryKey ?? "", OriginFK = originForeignKey ?? "", DestFK = destForeignKey ?? "",
            };
            if (relAttrFields != null) r.Fields = Fields.DataOf(relAttrFields).Select(f => f.Clone()).ToList();
            Store.Relationships.Add(r);
            Store.Save();
            return Wrap(r);
        }

        ClassData Mine(IObjectClass oc, string what)
        {
            if (!(oc is ObjectClassBase b) || b.Ws.Store != Store || !Store.Classes.Contains(b.Data))
                throw StoreError.Com("the " + what + " class is not a class of this geodatabase");
            return b.Data;
        }

        // ---- domains
        public IEnumDomain Domains => new EnumDomain(Store.Domains.Select(d => DomainUtil.Make(d.Clone())));

        public void AddDomain(IDomain domain)
        {
            var d = DomainUtil.DataOf(domain).Clone();
            if (string.IsNullOrWhiteSpace(d.Name)) throw StoreError.Com("a domain needs a name");
            if (Store.FindDomain(d.Name) != null) throw StoreError.Com("the domain " + d.Name + " already exists");
            d.Owner = User ?? "";
            DomainUtil.Validate(d);
            Store.Domains.Add(d);
            Store.Save();
        }

        public IDomain get_DomainByName(string domainName)
        {
            var d = Store.FindDomain(domainName);
            return d == null ? null : DomainUtil.Make(d.Clone());
        }

        public bool get_CanDeleteDomain(string domainName) => Store.FindDomain(domainName) != null && !Store.DomainInUse(domainName);

        public void DeleteDomain(string domainName)
        {
            var d = Store.FindDomain(domainName) ?? throw StoreError.Com("no domain " + domainName);
            if (Store.DomainInUse(d.Name)) throw StoreError.Com("the domain " + d.Name + " is used by a field");
            Store.Domains.Remove(d);
            Store.Save();
        }

        public void AlterDomain(IDomain domain)
        {
            var d = DomainUtil.DataOf(domain).Clone();
            var old = Store.FindDomain(d.Name) ?? throw StoreError.Com("no domain " + d.Name);
            if (old.Coded != d.Coded) throw StoreError.Com("the domain " + d.Name + " cannot change between coded and range");
            d.Owner = old.Owner;
            DomainUtil.Validate(d);
            Store.Domains[Store.Domains.IndexOf(old)] = d;
            Store.Save();
        }

        // ---- edit sessions: changes are saved at once; stopping without saving restores the
        // store as it was when editing started, aborting an operation as it was when it started.
        public bool IsBeingEdited() => _editing;
        /// <summary>
        /// withUndoRedo is ignored in this stub, which only keeps the store text so that
        /// StopEditing(false) can restore it. In ArcObjects the flag decides whether edit
        /// operations go onto an undo/redo stack.
        /// </summary>
        public void StartEditing(bool withUndoRedo)
        {
            if (_editing) throw StoreError.Com("an edit session is already open");
            _editing = true;
            _editSnapshot = Store.ToText();
        }
        public void StartEditOperation()
        {
            if (!_editing) throw StoreError.Com("no edit session is open");
            _operationSnapshot = Store.ToText();
        }
        /// <summary>
        /// Apart from the session check, this stub does nothing here, because every change is
        /// already saved when it is made. In ArcObjects, StopEditOperation is the call that
        /// completes the operation begun by StartEditOperation.
        /// </summary>
        public void StopEditOperation() { if (!_editing) throw StoreError.Com("no edit session is open"); }
        public void AbortEditOperation()
        {
            if (!_editing) throw StoreError.Com("no edit session is open");
            Store.Load(_operationSnapshot);
            _wrappers.Clear();
            Store.Save();
        }
        public void StopEditing(bool saveEdits)
        {
            if (!_editing) throw StoreError.Com("no edit session is open");
            _editing = false;
            if (!saveEdits)
            {
                Store.Load(_editSnapshot);
                _wrappers.Clear();
                Store.Save();
            }
            _editSnapshot = null;
        }

        // ---- dataset container: moves a class to the root
        public void AddDataset(IDataset dataset) => MoveClass(dataset, null);

        internal void MoveClass(IDataset dataset, FeatureDatasetData target)
        {
            if (!(dataset is ObjectClassBase b) || b.Ws.Store != Store) throw StoreError.Com("only tables and feature classes of this geodatabase can be moved");
            var c = b.Data;
            if (target != null && !c.IsFeatureClass) throw StoreError.Com("a table cannot be put in a feature dataset");
            if (Store.NetworkOf(c.Name) != null) throw StoreError.Com(c.Name + " is part of a geometric network");
            if (c.Dataset != null && target == null) c.SR = Store.FindDataset(c.Dataset)?.SR?.Clone();
            if (target != null) c.SR = null;
            c.Dataset = target?.Name;
            Store.Save();
        }
    }

    internal class SdeWorkspace : Workspace, IDatabaseConnectionInfo3
    {
        readonly string _client;
        internal SdeWorkspace(Store store, string path, string user, string client)
            : base(store, path, esriWorkspaceType.esriRemoteDatabaseWorkspace, user) { _client = client ?? ""; }
        public string ConnectedUser => User ?? "";
        /// <summary>
        /// This stub recognises only DBCLIENT=sqlserver (trimmed, any case). Every other client
        /// gives Unknown, whereas ArcObjects reports the actual DBMS, such as Oracle or PostgreSQL.
        /// </summary>
        public esriConnectionDBMS ConnectionDBMS =>
            _client.Trim().Equals("sqlserver", StringComparison.OrdinalIgnoreCase) ? esriConnectionDBMS.esriConnectionDBMS_SQLServer : esriConnectionDBMS.esriConnectionDBMS_Unknown;
    }

    // ------------------------------------------------------------------ names
    internal class DatasetName : IName, IDatasetName
    {
        protected readonly Workspace Ws;
        internal DatasetName(Workspace ws, string name, esriDatasetType type) { Ws = ws; Name = name; Type = type; }
        public string Name { get; }
        public esriDatasetType Type { get; }

        public object Open()
        {
            object data = null;
            switch (Type)
            {
                case esriDatasetType.esriDTFeatureDataset: data = Ws.Store.FindDataset(Name); break;
                case esriDatasetType.esriDTTable:
                case esriDatasetType.esriDTFeatureClass: data = Ws.Store.FindClass(Name); break;
                case esriDatasetType.esriDTRelationshipClass: data = Ws.Store.FindRel(Name); break;
                default: data = Ws.Store.Networks.FirstOrDefault(n => Store.Same(n.Name, Name)); break;
            }
            return Ws.OpenData(data) ?? throw StoreError.Com("the dataset " + Name + " no longer exists");
        }
    }

    internal class TableName : DatasetName, ITableName
    {
        internal TableName(Workspace ws, string name, esriDatasetType type) : base(ws, name, type) { }
    }

    internal class RelationshipClassName : DatasetName, IRelationshipClassName
    {
        internal RelationshipClassName(Workspace ws, string name) : base(ws, name, esriDatasetType.esriDTRelationshipClass) { }
    }

    internal class FeatureDatasetName : DatasetName, IFeatureDatasetName
    {
        internal FeatureDatasetName(Workspace ws, string name) : base(ws, name, esriDatasetType.esriDTFeatureDataset) { }
        public IEnumDatasetName FeatureClassNames =>
            new EnumDatasetName(Ws.Store.Classes.Where(c => Store.Same(c.Dataset, Name)).Select(c => (IDatasetName)Ws.NameOf(c)));
        public IEnumDatasetName RelationshipClassNames =>
            new EnumDatasetName(Ws.Store.Relationships.Where(r => Store.Same(r.Dataset, Name)).Select(r => (IDatasetName)Ws.NameOf(r)));
        public IEnumDatasetName TableNames => new EnumDatasetName(Enumerable.Empty<IDatasetName>());
    }

    internal class WorkspaceName : IWorkspaceName, IName
    {
        readonly Func<IWorkspace> _open;
        IWorkspace _ws;
        internal WorkspaceName(Func<IWorkspace> open) { _open = open; }
        public object Open() => _ws ?? (_ws = _open());
    }

    // ------------------------------------------------------------------ enumerators (snapshots)
    internal class Enumerator<T> where T : class
    {
        readonly List<T> _items;
        int _i;
        internal Enumerator(IEnumerable<T> items) { _items = items.ToList(); }
        public void Reset() { _i = 0; }
        public T Next() => _i < _items.Count ? _items[_i++] : null;
    }
    internal class EnumDataset : Enumerator<IDataset>, IEnumDataset { internal EnumDataset(IEnumerable<IDataset> x) : base(x) { } }
    internal class EnumDatasetName : Enumerator<IDatasetName>, IEnumDatasetName { internal EnumDatasetName(IEnumerable<IDatasetName> x) : base(x) { } }
    internal class EnumDomain : Enumerator<IDomain>, IEnumDomain { internal EnumDomain(IEnumerable<IDomain> x) : base(x) { } }
    internal class EnumFeatureClass : Enumerator<IFeatureClass>, IEnumFeatureClass { internal EnumFeatureClass(IEnumerable<IFeatureClass> x) : base(x) { } }
    internal class EnumRelationshipClass : Enumerator<IRelationshipClass>, IEnumRelationshipClass { internal EnumRelationshipClass(IEnumerable<IRelationshipClass> x) : base(x) { } }
    internal class EnumRule : Enumerator<IRule>, IEnumRule { internal EnumRule(IEnumerable<IRule> x) : base(x) { } }
    internal class EnumFieldError : IEnumFieldError { }

    internal static class Factories
    {
        internal static PropertySet ReadSde(string path, out string store)
        {
            if (!File.Exists(path)) throw StoreError.Com("no connection file " + path);
            var props = new PropertySet();
            store = null;
            int n = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                n++;
                var line = raw.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) throw StoreError.Com(path + " line " + n + " is not NAME=VALUE");
                string name = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                if (name.Equals("STORE", StringComparison.OrdinalIgnoreCase))
                    store = Path.IsPathRooted(value) ? value : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), value);
                else props.Items.Add(new KeyValuePair<string, string>(name, value));
            }
            return props;
        }

        internal static string Get(PropertySet p, string name) => p.Items.FirstOrDefault(i => i.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;

        internal static string Combine(string path, string name, string ext)
        {
            if (string.IsNullOrEmpty(name)) throw StoreError.Com("a workspace needs a name");
            if (!name.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) name += ext;
            return Path.Combine(path ?? "", name);
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public class FileGDBWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IPropertySet ReadConnectionPropertiesFromFile(string fileName) => throw StoreError.Com("a file geodatabase has no connection file");

        /// <summary>
        /// hWnd is ignored here and in the other factories of this stub. ArcObjects uses it as the
        /// parent window for any connection dialog it shows.
        /// </summary>
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (string.IsNullOrEmpty(fileName) || !Directory.Exists(fileName)) throw StoreError.Com("no file geodatabase folder " + fileName);
            return new Workspace(Store.OpenFile(Path.Combine(fileName, Store.GdbFileName)), fileName, esriWorkspaceType.esriLocalDatabaseWorkspace, null);
        }

        public IWorkspaceName Create(string path, string name, IPropertySet connectionProperties, int hWnd)
        {
            string full = Factories.Combine(path, name, ".gdb");
            if (Directory.Exists(full) || File.Exists(full)) throw StoreError.Com(full + " already exists");
            // This stub creates only an empty folder, whereas ArcObjects writes a complete file
            // geodatabase into it.
            Directory.CreateDirectory(full);
            return new WorkspaceName(() => OpenFromFile(full, 0));
        }
    }

    public class AccessWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IPropertySet ReadConnectionPropertiesFromFile(string fileName) => throw StoreError.Com("a personal geodatabase has no connection file");

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) throw StoreError.Com("no personal geodatabase file " + fileName);
            return new Workspace(Store.OpenFile(fileName), fileName, esriWorkspaceType.esriLocalDatabaseWorkspace, null);
        }

        public IWorkspaceName Create(string path, string name, IPropertySet connectionProperties, int hWnd)
        {
            string full = Factories.Combine(path, name, ".mdb");
            if (File.Exists(full) || Directory.Exists(full)) throw StoreError.Com(full + " already exists");
            // This stub writes a small XML text file where ArcObjects would create a Microsoft
            // Access database.
            File.WriteAllText(full, "<geodatabase />" + Environment.NewLine);
            return new WorkspaceName(() => OpenFromFile(full, 0));
        }
    }

    public class SdeWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IPropertySet ReadConnectionPropertiesFromFile(string fileName) => Factories.ReadSde(fileName, out _);

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            var props = Factories.ReadSde(fileName, out string store);
            if (store == null) throw StoreError.Com(fileName + " has no STORE= line naming the store file");
            if (!File.Exists(store)) throw StoreError.Com("the store file " + store + " named by " + fileName + " does not exist");
            return new SdeWorkspace(Store.OpenFile(store), fileName, Factories.Get(props, "USER"), Factories.Get(props, "DBCLIENT"));
        }

        /// <summary>Writes a connection file of the given properties (a STORE property among them).</summary>
        public IWorkspaceName Create(string path, string name, IPropertySet connectionProperties, int hWnd)
        {
            string full = Factories.Combine(path, name, ".sde");
            if (connectionProperties == null) throw StoreError.Com("an SDE connection needs properties");
            connectionProperties.GetAllProperties(out object n, out object v);
            var names = (string[])n; var values = (object[])v;
            File.WriteAllLines(full, names.Select((x, i) => x + "=" + values[i]));
            return new WorkspaceName(() => OpenFromFile(full, 0));
        }
    }

    public class InMemoryWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IPropertySet ReadConnectionPropertiesFromFile(string fileName) => throw StoreError.Com("an in-memory workspace has no connection file");
        public IWorkspace OpenFromFile(string fileName, int hWnd) => throw StoreError.Com("an in-memory workspace has no file");

        /// <summary>A new, empty workspace that keeps no file.</summary>
        public IWorkspaceName Create(string path, string name, IPropertySet connectionProperties, int hWnd)
        {
            var store = new Store();
            return new WorkspaceName(() => new Workspace(store, name ?? "", esriWorkspaceType.esriLocalDatabaseWorkspace, null));
        }
    }
}
