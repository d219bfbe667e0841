// Stand-in for ESRI ArcObjects (geodatabase): the in-memory geodatabase and its one XML file.
//
// STORE FILE FORMAT. One XML file that a person can read and write by hand. A FileGDB workspace is
// a folder "*.gdb" holding "geodatabase.xml" (an empty folder is an empty geodatabase); an Access
// workspace is a "*.mdb" file that is this XML itself (an empty file is an empty geodatabase); an
// SDE workspace is a "*.sde" connection file whose STORE= line names this file (see Workspace.cs).
// Every schema or data change is written back to the file at once.
//
//   <geodatabase>                              root; children in any order
//     <codedValueDomain name= type= [description=] [owner=]>  <code value= name=/> ...
//     <rangeDomain name= type= min= max= [description=] [owner=]/>
//     <featureDataset name=>                   holds feature classes, relationship classes, networks
//       <spatialReference [wkid=]>PROJCS["name",...]</spatialReference>   absent: unknown
//       <featureClass .../> <relationshipClass .../> <geometricNetwork .../>
//     <featureClass .../>                      standalone (may hold <spatialReference>)
//     <table .../>
//     <relationshipClass .../>
//
//   table / featureClass attributes (all optional but name):
//     name, alias (default: name), id (ObjectClassID; absent: numbered after the highest given),
//     featureType (featureClass only: Simple*, Annotation, Dimension, SimpleEdge, ComplexEdge,
//     SimpleJunction, ComplexJunction), shapeType (Point, Polyline, Polygon, Null), hasM, hasZ
//     (these three describe the implied SHAPE field), versioned, versionedView, archiving,
//     ancillaryRole (None*, SourceAndSink), clsid, extclsid, modelNames (comma list).
//   Children: <field>..., <subtypes>, <index>..., <editorTracking>, <annotation>, <arcfm>, <row>...
//   An OBJECTID field (type OID) is implied first when the class has no OID field; a feature
//   class without a Geometry field gets a SHAPE field built from shapeType/hasM/hasZ (Polygon for
//   annotation); an annotation class gets the annotation fields it lacks (FEATUREID,
//   ANNOTATIONCLASSID, SYMBOLID: Integer; TEXTSTRING: String 255) and, without <subtypes>, one
//   subtype per label class on ANNOTATIONCLASSID (code = label class id, name = its name).
//
//   <field name= type= [alias=] [length=] [precision=] [scale=] [nullable=] [required=]
//          [editable=] [domain=] [default=] [modelNames=] [shapeType= hasM= hasZ= (Geometry)]/>
//     type: SmallInteger, Integer, Single, Double, String, Date, OID, Geometry, Blob, Raster,
//     GUID, GlobalID, XML. Defaults: length 50 for String, 38 for GUID/GlobalID, else 0;
//     nullable true (false for OID, GlobalID); required true for OID and Geometry; editable
//     false for OID and GlobalID.
//   <subtypes field= [default=]> <subtype code= name=> <field name= [domain=] [default=]/> ...
//     A field not listed under a subtype (or an absent attribute) takes the field's own domain
//     and default when the file is read (and a new subtype or field takes them when added);
//     domain="" / default="" mean none for that subtype. Saving writes only what differs from the
//     field. A class without subtypes enumerates one subtype: code 0 named after the class.
//   <index [name=] fields="A,B" [unique=false] [ascending=true]/>
//   <editorTracking [enabled=true] creator= createdAt= editor= editedAt= [utc=true]/>
//   <annotation [linkedClass=] [referenceScale=0] [units=Feet|Meters] [autoCreate=true]
//               [updateOnShapeChange=true] [requireSymbolId=false]>
//     <symbol id= [name=] [font=Arial] [size=8] [color="R,G,B"] [mask=None|Halo] [maskSize=0]/>
//     <labelClass [id=index] [name=Default] [symbol=0] [where=] [expression=]
//                 [engine=VBScript|JScript|Python] [simple=true] [unplaced=true] [maplex=false]
//                 [neverRemove=false]/>
//   <arcfm>...</arcfm>   ArcFM properties, read by the object reader stand-in (MMInterfaces.cs)
//   <row FIELD="value" .../>   one row; an absent attribute is null; OBJECTID numbered if absent;
//     names that are not XML names are encoded as XmlConvert.EncodeLocalName does. Dates are
//     written yyyy-MM-ddTHH:mm:ss, numbers in invariant culture. Geometry is not kept.
//
//   <relationshipClass name= origin= destination= [forwardLabel=] [backwardLabel=]
//        [cardinality=OneToOne|OneToMany*|ManyToMany] [notification=None*|Forward|Backward|Both]
//        [composite=false] [attributed=false] [originPrimaryKey=] [originForeignKey=]
//        [destinationPrimaryKey=] [destinationForeignKey=] [attachment=false]>
//     [<field .../>...  (attributed)]  [<arcfm>...</arcfm>]
//     A class has attachments when it is the origin of a relationship class with attachment="true"
//     (its destination is the attachment table).
//   <geometricNetwork name= [orphanJunctionClass=]>
//     <class name=/>...                        member classes (the orphan class is added)
//     <edgeRule fromClass= [fromSubtype=0] toClass= [toSubtype=0] [defaultJunctionClass=]
//               [defaultJunctionSubtype=0]> <junction class= [subtype=0]/>... </edgeRule>
//     <junctionRule edgeClass= [edgeSubtype=0] junctionClass= [junctionSubtype=0] [edgeMin=0]
//               [edgeMax=1] [junctionMin=0] [junctionMax=1] [default=false]/>
//
// Enum values are written as the short word (e.g. String, OneToMany, SimpleEdge); the full esri
// member name (esriFieldTypeString) is accepted too, in any case. Booleans: true/false (1/0).
// Names are matched without case. In an SDE store names are owner-qualified (OWNER.NAME).
//
// Small example:
//   <geodatabase>
//     <codedValueDomain name="Material" type="String"><code value="W" name="Wood"/></codedValueDomain>
//     <featureDataset name="Electric">
//       <spatialReference wkid="2230">PROJCS["NAD_1983_StatePlane_California_VI_FIPS_0406_Feet"]</spatialReference>
//       <featureClass name="Pole" shapeType="Point">
//         <field name="MATERIAL" type="String" length="1" domain="Material"/>
//         <row MATERIAL="W"/>
//       </featureClass>
//     </featureDataset>
//     <table name="Inspection"><field name="NOTE" type="String"/></table>
//   </geodatabase>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using stdole;

namespace ESRI.ArcGIS.Geodatabase
{
    internal static class StoreError
    {
        internal const int E_FAIL = unchecked((int)0x80004005);
        /// <summary>
        /// Every error raised here is a COMException with the generic E_FAIL code. ArcObjects
        /// instead raises COMExceptions that carry specific geodatabase error codes
        /// (esriGeoDatabaseError values).
        /// </summary>
        internal static COMException Com(string message) => new COMException("stand-in geodatabase: " + message, E_FAIL);
    }

    // ------------------------------------------------------------------ data
    internal class SpatialRefData
    {
        internal string Text = "";
        internal int Wkid;
        internal ISpatialReference ToObject() => Text.Trim() == "" ? (ISpatialReference)new UnknownCoordinateSystem() : new SpatialReference(Text, Wkid);
        internal static SpatialRefData From(ISpatialReference sr)
        {
            if (sr == null) return null;
            if (!(sr is IESRISpatialReferenceGEN gen)) throw StoreError.Com("unsupported spatial reference object");
            gen.ExportToESRISpatialReference(out string text, out int code);
            return new SpatialRefData { Text = text ?? "", Wkid = code };
        }
        internal SpatialRefData Clone() => (SpatialRefData)MemberwiseClone();
    }

    internal class FeatureDatasetData
    {
        internal string Name;
        internal SpatialRefData SR = new SpatialRefData();
    }

    internal class GeometryDefData
    {
        internal esriGeometryType GeometryType = esriGeometryType.esriGeometryNull;
        internal bool HasM, HasZ;
        internal SpatialRefData SR;
        internal GeometryDefData Clone() { var c = (GeometryDefData)MemberwiseClone(); c.SR = SR?.Clone(); return c; }
    }

    internal class FieldData
    {
        internal string Name = "";
        internal string Alias;
        internal esriFieldType Type = esriFieldType.esriFieldTypeSmallInteger;
        internal int Length, Precision, Scale;
        internal bool Nullable = true, Required, Editable = true;
        internal string Domain;              // domain name, null for none
        internal string Default;             // default as text, null for none
        internal GeometryDefData Geometry;   // Geometry fields only
        internal List<string> ModelNames = new List<string>();
        internal IDomain DetachedDomain;     // a domain set on a field not yet in a store

        /// <summary>A field with the defaults of its type.</summary>
        internal static FieldData Make(string name, esriFieldType type)
        {
            var f = new FieldData { Name = name };
            f.SetType(type);
            return f;
        }

        internal void SetType(esriFieldType type)
        {
            Type = type;
            Length = type == esriFieldType.esriFieldTypeString ? 50 : (type == esriFieldType.esriFieldTypeGUID || type == esriFieldType.esriFieldTypeGlobalID) ? 38 : 0;
            Nullable = !(type == esriFieldType.esriFieldTypeOID || type == esriFieldType.esriFieldTypeGlobalID);
            Required = type == esriFieldType.esriFieldTypeOID || type == esriFieldType.esriFieldTypeGeometry;
            Editable = !(type == esriFieldType.esriFieldTypeOID || type == esriFieldType.esriFieldTypeGlobalID);
            if (type == esriFieldType.esriFieldTypeGeometry && Geometry == null) Geometry = new GeometryDefData();
        }

        internal FieldData Clone()
        {
            var c = (FieldData)MemberwiseClone();
            c.Geometry = Geometry?.Clone();
            c.ModelNames = new List<string>(ModelNames);
            return c;
        }
    }

    /// <summary>A field's domain and default in one subtype ("" for none).</summary>
    internal class SubFieldData { internal string Domain = "", Default = ""; }

    internal class SubtypeData
    {
        internal int Code;
        internal string Name = "";
        internal Dictionary<string, SubFieldData> Fields = new Dictionary<string, SubFieldData>(StringComparer.OrdinalIgnoreCase);
    }

    internal class IndexData
    {
        internal string Name = "";
        internal bool Unique, Ascending = true;
        internal List<string> Fields = new List<string>();
    }

    internal class TrackingData
    {
        internal bool Enabled, Utc = true;
        internal string Creator, CreatedAt, Editor, EditedAt;
    }

    internal class LabelClassData
    {
        internal int Id;
        internal string Name = "Default", Where = "", Expression = "", Engine = "VBScript";
        internal bool Simple = true, Unplaced = true, Maplex, NeverRemove;
        internal int SymbolId;
        internal TextSymbol OwnSymbol;   // the symbol of a label class not yet stored
        internal LabelClassData Clone() { var c = (LabelClassData)MemberwiseClone(); c.OwnSymbol = OwnSymbol?.Clone(); return c; }
    }

    internal class AnnoData
    {
        internal string LinkedClass;
        internal double ReferenceScale;
        internal string Units;
        internal bool AutoCreate = true, UpdateOnShapeChange = true, RequireSymbolId;
        internal List<SymbolEntry> Symbols = new List<SymbolEntry>();
        internal List<LabelClassData> Labels = new List<LabelClassData>();
        internal AnnoData Clone()
        {
            var c = (AnnoData)MemberwiseClone();
            c.Symbols = Symbols.Select(s => s.Clone()).ToList();
            c.Labels = Labels.Select(l => l.Clone()).ToList();
            return c;
        }
    }

    internal class ClassData
    {
        internal string Name = "", Alias;
        internal int Id;
        internal string Dataset;   // feature dataset name, null at the root
        internal bool IsFeatureClass;
        internal esriFeatureType FeatureType = esriFeatureType.esriFTSimple;
        internal List<FieldData> Fields = new List<FieldData>();
        internal string SubtypeField;
        internal int DefaultSubtype;
        internal List<SubtypeData> Subtypes = new List<SubtypeData>();
        internal List<IndexData> Indexes = new List<IndexData>();
        internal bool Versioned, Archiving;
        internal string VersionedView;
        internal TrackingData Tracking = new TrackingData();
        internal SpatialRefData SR;            // standalone feature classes
        internal string Clsid, ExtClsid;
        internal AnnoData Anno;                // annotation feature classes
        internal esriNetworkClassAncillaryRole AncillaryRole;
        internal List<string> ModelNames = new List<string>();
        internal XElement ArcFM;
        internal List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();

        internal FieldData Field(string name) => Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        internal FieldData ShapeField => Fields.FirstOrDefault(f => f.Type == esriFieldType.esriFieldTypeGeometry);
        internal FieldData OidField => Fields.FirstOrDefault(f => f.Type == esriFieldType.esriFieldTypeOID);
        internal SubtypeData Subtype(int code) => Subtypes.FirstOrDefault(s => s.Code == code);
        internal bool HasSubtypeField => !string.IsNullOrEmpty(SubtypeField);

        /// <summary>The field's values in the subtype; a field without its own values there takes
        /// the field's domain and default, which stay with the subtype from then on.</summary>
        internal SubFieldData SubField(SubtypeData st, FieldData f)
        {
            if (!st.Fields.TryGetValue(f.Name, out var v)) st.Fields[f.Name] = v = new SubFieldData { Domain = null, Default = null };
            if (v.Domain == null) v.Domain = f.Domain ?? "";
            if (v.Default == null) v.Default = f.Default ?? "";
            return v;
        }

        /// <summary>Gives every subtype its own values for every field.</summary>
        internal void FillSubtypes() { foreach (var st in Subtypes) foreach (var f in Fields) SubField(st, f); }

        internal SubtypeData AddSubtype(int code, string name)
        {
            var st = new SubtypeData { Code = code, Name = name ?? "" };
            Subtypes.Add(st);
            FillSubtypes();
            return st;
        }
    }

    internal class CodeData { internal object Value; internal string Name = ""; }

    internal class DomainData
    {
        internal string Name = "", Owner = "", Description = "";
        internal esriFieldType FieldType = esriFieldType.esriFieldTypeString;
        internal bool Coded;
        internal List<CodeData> Codes = new List<CodeData>();
        internal object Min, Max;
        internal DomainData Clone()
        {
            var c = (DomainData)MemberwiseClone();
            c.Codes = Codes.Select(x => new CodeData { Value = x.Value, Name = x.Name }).ToList();
            return c;
        }
    }

    internal class RelData
    {
        internal string Name = "", Origin = "", Destination = "", ForwardLabel = "", BackwardLabel = "";
        internal esriRelCardinality Cardinality = esriRelCardinality.esriRelCardinalityOneToMany;
        internal esriRelNotification Notification = esriRelNotification.esriRelNotificationNone;
        internal bool Composite, Attributed, Attachment;
        internal string OriginPK = "", OriginFK = "", DestPK = "", DestFK = "";
        internal string Dataset;
        internal List<FieldData> Fields = new List<FieldData>();
        internal XElement ArcFM;
    }

    internal class JunctionRef { internal string Class; internal int Subtype; }

    internal class EdgeRuleData
    {
        internal string FromClass, ToClass, DefaultClass;
        internal int FromSubtype, ToSubtype, DefaultSubtype;
        internal List<JunctionRef> Junctions = new List<JunctionRef>();
    }

    internal class JunctionRuleData
    {
        internal string EdgeClass, JunctionClass;
        internal int EdgeSubtype, JunctionSubtype, EdgeMin, EdgeMax = 1, JunctionMin, JunctionMax = 1;
        internal bool Default;
    }

    internal class NetworkData
    {
        internal string Name = "", Dataset, OrphanJunction;
        internal List<string> Classes = new List<string>();
        internal List<EdgeRuleData> EdgeRules = new List<EdgeRuleData>();
        internal List<JunctionRuleData> JunctionRules = new List<JunctionRuleData>();
        internal bool Has(string cls) => Classes.Any(c => Store.Same(c, cls));
    }

    // ------------------------------------------------------------------ values
    internal static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string Text(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime d) return d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
            if (v is bool b) return b ? "1" : "0";
            return Convert.ToString(v, Inv);
        }

        /// <summary>The value as the .NET type of the field type; null stays null.</summary>
        internal static object To(esriFieldType t, object v)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                switch (t)
                {
                    case esriFieldType.esriFieldTypeSmallInteger: return Convert.ToInt16(v is string s1 ? (object)s1.Trim() : v, Inv);
                    case esriFieldType.esriFieldTypeInteger:
                    case esriFieldType.esriFieldTypeOID: return Convert.ToInt32(v is string s2 ? (object)s2.Trim() : v, Inv);
                    case esriFieldType.esriFieldTypeSingle: return Convert.ToSingle(v, Inv);
                    case esriFieldType.esriFieldTypeDouble: return Convert.ToDouble(v, Inv);
                    case esriFieldType.esriFieldTypeDate:
                        return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, Inv), Inv, DateTimeStyles.AllowWhiteSpaces);
                    case esriFieldType.esriFieldTypeGeometry:
                    case esriFieldType.esriFieldTypeBlob:
                    case esriFieldType.esriFieldTypeRaster: return v;
                    default: return Text(v);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw StoreError.Com("the value '" + Text(v) + "' is not a valid " + Xml.EnumText(t, "esriFieldType") + ": " + ex.Message);
            }
        }

        internal static bool Equal(object a, object b) => a != null && b != null && Text(a) == Text(b);
    }

    // ------------------------------------------------------------------ store
    internal class Store
    {
        internal const string GdbFileName = "geodatabase.xml";
        static readonly Dictionary<string, Store> Cache = new Dictionary<string, Store>(StringComparer.Ordinal);

        internal string FilePath;     // null: in memory only
        string _lastText;

        internal List<FeatureDatasetData> Datasets = new List<FeatureDatasetData>();
        internal List<ClassData> Classes = new List<ClassData>();
        internal List<RelData> Relationships = new List<RelData>();
        internal List<DomainData> Domains = new List<DomainData>();
        internal List<NetworkData> Networks = new List<NetworkData>();

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The store kept in a file; read again when the file changed since it was last
        /// read or written here. A missing or empty file is an empty geodatabase.</summary>
        internal static Store OpenFile(string path)
        {
            string full = Path.GetFullPath(path);
            string text = File.Exists(full) ? File.ReadAllText(full) : null;
            lock (Cache)
            {
                if (!Cache.TryGetValue(full, out var store))
                    Cache[full] = store = new Store { FilePath = full };
                else if (store._lastText == text)
                    return store;
                store.Load(text);
                return store;
            }
        }

        internal void Load(string text)
        {
            Datasets.Clear(); Classes.Clear(); Relationships.Clear(); Domains.Clear(); Networks.Clear();
            _lastText = text;
            if (string.IsNullOrWhiteSpace(text)) return;
            XDocument doc;
            try { doc = XDocument.Parse(text); }
            catch (XmlException ex) { throw StoreError.Com((FilePath ?? "store") + " is not valid XML: " + ex.Message); }
            try { Xml.Read(this, doc.Root); }
            catch (COMException ex) { throw new COMException(ex.Message + (FilePath != null ? " (in " + FilePath + ")" : ""), ex.ErrorCode); }
        }

        internal string ToText()
        {
            var doc = new XDocument(Xml.Write(this));
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, Encoding = Encoding.UTF8 }))
                doc.Save(w);
            return sb.ToString() + Environment.NewLine;
        }

        /// <summary>Writes the store to its file (nothing for an in-memory store).</summary>
        internal void Save()
        {
            if (FilePath == null) return;
            string text = ToText();
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, text);
            _lastText = text;
        }

        // lookups by the stored (full) name
        internal ClassData FindClass(string name) => Classes.FirstOrDefault(c => Same(c.Name, name));
        internal ClassData FindClass(int id) => Classes.FirstOrDefault(c => c.Id == id);
        internal FeatureDatasetData FindDataset(string name) => Datasets.FirstOrDefault(d => Same(d.Name, name));
        internal RelData FindRel(string name) => Relationships.FirstOrDefault(r => Same(r.Name, name));
        internal DomainData FindDomain(string name) => Domains.FirstOrDefault(d => Same(d.Name, name));
        internal NetworkData NetworkOf(string cls) => Networks.FirstOrDefault(n => n.Has(cls));
        internal bool NameTaken(string name) =>
            FindClass(name) != null || FindDataset(name) != null || FindRel(name) != null || Networks.Any(n => Same(n.Name, name));
        internal int NextClassId() => Classes.Count == 0 ? 1 : Classes.Max(c => c.Id) + 1;

        /// <summary>True while a field (or a subtype of a field) of any class uses the domain.</summary>
        internal bool DomainInUse(string name) =>
            Classes.Any(c => c.Fields.Any(f => Same(f.Domain, name)) || c.Subtypes.Any(s => s.Fields.Values.Any(v => Same(v.Domain, name))))
            || Relationships.Any(r => r.Fields.Any(f => Same(f.Domain, name)));
    }

    // ------------------------------------------------------------------ XML
    internal static class Xml
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---- small helpers
        internal static string EnumText<T>(T value, string prefix) where T : struct
        {
            string s = value.ToString();
            return s.StartsWith(prefix, StringComparison.Ordinal) ? s.Substring(prefix.Length) : s;
        }

        internal static T ParseEnum<T>(string text, string prefix, string what) where T : struct
        {
            string t = (text ?? "").Trim().Replace(" ", "");
            foreach (T v in Enum.GetValues(typeof(T)))
            {
                string n = v.ToString();
                if (Store.Same(n, t) || Store.Same(n, prefix + t)) return v;
            }
            throw StoreError.Com("unknown " + what + " '" + text + "'");
        }

        static string A(XElement e, string name) => e.Attribute(name)?.Value;
        static string Req(XElement e, string name) =>
            A(e, name) ?? throw StoreError.Com("<" + e.Name.LocalName + "> needs a " + name + " attribute");

        static bool B(XElement e, string name, bool def)
        {
            string v = A(e, name);
            if (v == null) return def;
            switch (v.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": return true;
                case "false": case "0": case "no": return false;
                default: throw StoreError.Com("<" + e.Name.LocalName + "> " + name + "='" + v + "' is not true or false");
            }
        }

        static int I(XElement e, string name, int def)
        {
            string v = A(e, name);
            if (v == null) return def;
            if (int.TryParse(v.Trim(), NumberStyles.Integer, Inv, out int r)) return r;
            throw StoreError.Com("<" + e.Name.LocalName + "> " + name + "='" + v + "' is not a whole number");
        }

        static double D(XElement e, string name, double def)
        {
            string v = A(e, name);
            if (v == null) return def;
            if (double.TryParse(v.Trim(), NumberStyles.Float, Inv, out double r)) return r;
            throw StoreError.Com("<" + e.Name.LocalName + "> " + name + "='" + v + "' is not a number");
        }

        static List<string> L(XElement e, string name) =>
            (A(e, name) ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();

        static void Put(XElement e, string name, object value, object def = null)
        {
            if (value == null) return;
            string s = value is bool b ? (b ? "true" : "false") : value is double d ? d.ToString("R", Inv) : Convert.ToString(value, Inv);
            string ds = def == null ? null : def is bool db ? (db ? "true" : "false") : def is double dd ? dd.ToString("R", Inv) : Convert.ToString(def, Inv);
            if (ds != null && s == ds) return;
            e.SetAttributeValue(name, s);
        }

        internal static int ParseColor(string text)
        {
            var p = (text ?? "0,0,0").Split(',');
            if (p.Length != 3 || !p.All(x => int.TryParse(x.Trim(), out int c) && c >= 0 && c <= 255))
                throw StoreError.Com("color '" + text + "' is not R,G,B with each 0..255");
            var v = p.Select(x => int.Parse(x.Trim())).ToArray();
            return v[0] + v[1] * 256 + v[2] * 65536;
        }

        internal static string ColorText(int rgb) => (rgb & 255) + "," + ((rgb >> 8) & 255) + "," + ((rgb >> 16) & 255);

        // ---- read
        internal static void Read(Store s, XElement root)
        {
            if (root == null || root.Name.LocalName != "geodatabase")
                throw StoreError.Com("the root element must be <geodatabase>");
            var pendingIds = new List<ClassData>();
            foreach (var e in root.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "codedValueDomain":
                    case "rangeDomain": s.Domains.Add(ReadDomain(e)); break;
                    case "featureDataset":
                        var fds = new FeatureDatasetData { Name = Req(e, "name") };
                        if (s.FindDataset(fds.Name) != null) throw StoreError.Com("two feature datasets named " + fds.Name);
                        s.Datasets.Add(fds);
                        foreach (var c in e.Elements())
                        {
                            switch (c.Name.LocalName)
                            {
                                case "spatialReference": fds.SR = ReadSR(c); break;
                                case "featureClass": s.Classes.Add(ReadClass(c, fds.Name, pendingIds)); break;
                                case "relationshipClass": s.Relationships.Add(ReadRel(c, fds.Name)); break;
                                case "geometricNetwork": s.Networks.Add(ReadNetwork(c, fds.Name)); break;
                                default: throw StoreError.Com("<" + c.Name.LocalName + "> cannot be in a <featureDataset>");
                            }
                        }
                        break;
                    case "featureClass":
                    case "table": s.Classes.Add(ReadClass(e, null, pendingIds)); break;
                    case "relationshipClass": s.Relationships.Add(ReadRel(e, null)); break;
                    default: throw StoreError.Com("unknown element <" + e.Name.LocalName + "> in <geodatabase>");
                }
            }
            foreach (var c in pendingIds) c.Id = s.NextClassId();
            Check(s);
        }

        /// <summary>Names must be unique and every reference must name something that exists;
        /// references are set to the stored spelling of the name.</summary>
        static void Check(Store s)
        {
            var names = s.Classes.Select(c => c.Name).Concat(s.Relationships.Select(r => r.Name)).Concat(s.Datasets.Select(d => d.Name)).Concat(s.Networks.Select(n => n.Name));
            var dup = names.GroupBy(n => n, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
            if (dup != null) throw StoreError.Com("the name " + dup.Key + " is used twice");
            var ids = s.Classes.GroupBy(c => c.Id).FirstOrDefault(g => g.Count() > 1);
            if (ids != null) throw StoreError.Com("two classes have id " + ids.Key);
            var domDup = s.Domains.GroupBy(d => d.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
            if (domDup != null) throw StoreError.Com("two domains named " + domDup.Key);

            string Cls(string name, string where)
            {
                var c = s.FindClass(name) ?? throw StoreError.Com(where + " names the class '" + name + "', which does not exist");
                return c.Name;
            }
            void Dom(string name, string where)
            {
                if (!string.IsNullOrEmpty(name) && s.FindDomain(name) == null)
                    throw StoreError.Com(where + " names the domain '" + name + "', which does not exist");
            }
            foreach (var c in s.Classes)
            {
                foreach (var f in c.Fields) Dom(f.Domain, "field " + c.Name + "." + f.Name);
                foreach (var st in c.Subtypes)
                    foreach (var kv in st.Fields)
                    {
                        if (c.Field(kv.Key) == null) throw StoreError.Com("subtype " + st.Code + " of " + c.Name + " names the field '" + kv.Key + "', which does not exist");
                        Dom(kv.Value.Domain, "subtype " + st.Code + " of " + c.Name);
                    }
                if (c.HasSubtypeField && c.Field(c.SubtypeField) == null) throw StoreError.Com("the subtype field of " + c.Name + " does not exist");
                foreach (var ix in c.Indexes)
                    foreach (var f in ix.Fields)
                        if (c.Field(f) == null) throw StoreError.Com("index " + ix.Name + " of " + c.Name + " names the field '" + f + "', which does not exist");
                if (c.Anno != null && !string.IsNullOrEmpty(c.Anno.LinkedClass)) c.Anno.LinkedClass = Cls(c.Anno.LinkedClass, "annotation " + c.Name);
            }
            foreach (var r in s.Relationships)
            {
                r.Origin = Cls(r.Origin, "relationship class " + r.Name);
                r.Destination = Cls(r.Destination, "relationship class " + r.Name);
                void Key(string cls, string field, string what)
                {
                    if (!string.IsNullOrEmpty(field) && s.FindClass(cls).Field(field) == null)
                        throw StoreError.Com("relationship class " + r.Name + ": the " + what + " " + field + " is not a field of " + cls);
                }
                Key(r.Origin, r.OriginPK, "origin primary key");
                Key(r.Destination, r.DestPK, "destination primary key");
                if (!r.Attributed) Key(r.Destination, r.OriginFK, "origin foreign key");
            }
            foreach (var n in s.Networks)
            {
                string where = "geometric network " + n.Name;
                n.Classes = n.Classes.Select(c => Cls(c, where)).ToList();
                if (!string.IsNullOrEmpty(n.OrphanJunction))
                {
                    n.OrphanJunction = Cls(n.OrphanJunction, where);
                    if (!n.Has(n.OrphanJunction)) n.Classes.Add(n.OrphanJunction);
                }
                foreach (var c in n.Classes)
                {
                    var cd = s.FindClass(c);
                    if (!cd.IsFeatureClass || !Store.Same(cd.Dataset, n.Dataset))
                        throw StoreError.Com(where + ": " + c + " is not a feature class of its feature dataset");
                }
                string Member(string c)
                {
                    c = Cls(c, where);
                    if (!n.Has(c)) throw StoreError.Com(where + ": a rule names " + c + ", which is not in the network");
                    return c;
                }
                foreach (var r in n.EdgeRules)
                {
                    r.FromClass = Member(r.FromClass); r.ToClass = Member(r.ToClass);
                    foreach (var j in r.Junctions) j.Class = Member(j.Class);
                    if (r.DefaultClass != null) r.DefaultClass = Member(r.DefaultClass);
                }
                foreach (var r in n.JunctionRules) { r.EdgeClass = Member(r.EdgeClass); r.JunctionClass = Member(r.JunctionClass); }
            }
        }

        static SpatialRefData ReadSR(XElement e) => new SpatialRefData { Text = e.Value.Trim(), Wkid = I(e, "wkid", 0) };

        static DomainData ReadDomain(XElement e)
        {
            var d = new DomainData
            {
                Name = Req(e, "name"),
                Owner = A(e, "owner") ?? "",
                Description = A(e, "description") ?? "",
                FieldType = ParseEnum<esriFieldType>(Req(e, "type"), "esriFieldType", "field type"),
                Coded = e.Name.LocalName == "codedValueDomain"
            };
            if (d.Coded)
            {
                foreach (var c in e.Elements())
                {
                    if (c.Name.LocalName != "code") throw StoreError.Com("<" + c.Name.LocalName + "> cannot be in a <codedValueDomain>");
                    var v = Values.To(d.FieldType, Req(c, "value"));
                    if (d.Codes.Any(x => Values.Equal(x.Value, v))) throw StoreError.Com("domain " + d.Name + " has the code " + Values.Text(v) + " twice");
                    d.Codes.Add(new CodeData { Value = v, Name = A(c, "name") ?? "" });
                }
            }
            else
            {
                d.Min = Values.To(d.FieldType, Req(e, "min"));
                d.Max = Values.To(d.FieldType, Req(e, "max"));
            }
            return d;
        }

        static FieldData ReadField(XElement e, string owner)
        {
            var f = FieldData.Make(Req(e, "name"), ParseEnum<esriFieldType>(Req(e, "type"), "esriFieldType", "field type"));
            f.Alias = A(e, "alias");
            f.Length = I(e, "length", f.Length);
            f.Precision = I(e, "precision", 0);
            f.Scale = I(e, "scale", 0);
            f.Nullable = B(e, "nullable", f.Nullable);
            f.Required = B(e, "required", f.Required);
            f.Editable = B(e, "editable", f.Editable);
            f.Domain = string.IsNullOrEmpty(A(e, "domain")) ? null : A(e, "domain");
            f.Default = string.IsNullOrEmpty(A(e, "default")) ? null : Values.Text(Values.To(f.Type, A(e, "default")));
            f.ModelNames = L(e, "modelNames");
            if (f.Type == esriFieldType.esriFieldTypeGeometry)
                f.Geometry = ReadGeometry(e, new GeometryDefData());
            if (e.HasElements) throw StoreError.Com("field " + owner + "." + f.Name + " cannot hold elements");
            return f;
        }

        static GeometryDefData ReadGeometry(XElement e, GeometryDefData g)
        {
            if (A(e, "shapeType") != null) g.GeometryType = ParseEnum<esriGeometryType>(A(e, "shapeType"), "esriGeometry", "shape type");
            g.HasM = B(e, "hasM", g.HasM);
            g.HasZ = B(e, "hasZ", g.HasZ);
            return g;
        }

        static ClassData ReadClass(XElement e, string dataset, List<ClassData> pendingIds)
        {
            var c = new ClassData
            {
                Name = Req(e, "name"),
                Alias = A(e, "alias"),
                Dataset = dataset,
                IsFeatureClass = e.Name.LocalName == "featureClass",
                Versioned = B(e, "versioned", false),
                VersionedView = A(e, "versionedView"),
                Archiving = B(e, "archiving", false),
                Clsid = A(e, "clsid"),
                ExtClsid = A(e, "extclsid"),
                ModelNames = L(e, "modelNames"),
            };
            if (A(e, "id") != null) c.Id = I(e, "id", 0); else pendingIds.Add(c);
            if (c.IsFeatureClass)
            {
                c.FeatureType = ParseEnum<esriFeatureType>(A(e, "featureType") ?? "Simple", "esriFT", "feature type");
                c.AncillaryRole = ParseEnum<esriNetworkClassAncillaryRole>(A(e, "ancillaryRole") ?? "None", "esriNCAR", "ancillary role");
            }
            else if (A(e, "featureType") != null || A(e, "shapeType") != null)
                throw StoreError.Com("table " + c.Name + " cannot have a featureType or shapeType (use <featureClass>)");

            foreach (var x in e.Elements())
            {
                switch (x.Name.LocalName)
                {
                    case "field":
                        var f = ReadField(x, c.Name);
                        if (c.Field(f.Name) != null) throw StoreError.Com(c.Name + " has two fields named " + f.Name);
                        if (f.Type == esriFieldType.esriFieldTypeGeometry && !c.IsFeatureClass) throw StoreError.Com("table " + c.Name + " cannot have a Geometry field");
                        c.Fields.Add(f);
                        break;
                    case "spatialReference":
                        if (!c.IsFeatureClass || dataset != null) throw StoreError.Com(c.Name + ": only a standalone feature class has its own <spatialReference>");
                        c.SR = ReadSR(x);
                        break;
                    case "subtypes":
                        c.SubtypeField = Req(x, "field");
                        c.DefaultSubtype = I(x, "default", 0);
                        foreach (var st in x.Elements())
                        {
                            if (st.Name.LocalName != "subtype") throw StoreError.Com("<" + st.Name.LocalName + "> cannot be in <subtypes>");
                            var sd = new SubtypeData { Code = I(st, "code", 0), Name = A(st, "name") ?? "" };
                            if (A(st, "code") == null) throw StoreError.Com("a subtype of " + c.Name + " has no code");
                            if (c.Subtype(sd.Code) != null) throw StoreError.Com(c.Name + " has subtype " + sd.Code + " twice");
                            foreach (var sf in st.Elements("field"))
                                sd.Fields[Req(sf, "name")] = new SubFieldData { Domain = A(sf, "domain"), Default = A(sf, "default") };
                            c.Subtypes.Add(sd);
                        }
                        break;
                    case "index":
                        c.Indexes.Add(new IndexData { Name = A(x, "name") ?? "", Unique = B(x, "unique", false), Ascending = B(x, "ascending", true), Fields = L(x, "fields") });
                        break;
                    case "editorTracking":
                        c.Tracking = new TrackingData
                        {
                            Enabled = B(x, "enabled", true), Utc = B(x, "utc", true),
                            Creator = A(x, "creator"), CreatedAt = A(x, "createdAt"), Editor = A(x, "editor"), EditedAt = A(x, "editedAt")
                        };
                        break;
                    case "annotation":
                        if (!c.IsFeatureClass) throw StoreError.Com("table " + c.Name + " cannot hold <annotation>");
                        c.Anno = ReadAnno(x);
                        break;
                    case "arcfm": c.ArcFM = new XElement(x); break;
                    case "row": break;
                    default: throw StoreError.Com("<" + x.Name.LocalName + "> cannot be in <" + e.Name.LocalName + " name=\"" + c.Name + "\">");
                }
            }
            if (c.Anno != null && c.FeatureType == esriFeatureType.esriFTSimple && A(e, "featureType") == null)
                c.FeatureType = esriFeatureType.esriFTAnnotation;
            if (c.FeatureType == esriFeatureType.esriFTAnnotation && c.Anno == null) c.Anno = new AnnoData();
            if (c.FeatureType != esriFeatureType.esriFTAnnotation && c.Anno != null) throw StoreError.Com(c.Name + " holds <annotation> but is not an Annotation feature class");

            // implied fields
            if (c.OidField == null) c.Fields.Insert(0, FieldData.Make("OBJECTID", esriFieldType.esriFieldTypeOID));
            if (c.IsFeatureClass)
            {
                var shape = c.ShapeField;
                if (shape == null)
                {
                    shape = FieldData.Make("SHAPE", esriFieldType.esriFieldTypeGeometry);
                    if (c.FeatureType == esriFeatureType.esriFTAnnotation || c.FeatureType == esriFeatureType.esriFTDimension)
                        shape.Geometry.GeometryType = esriGeometryType.esriGeometryPolygon;
                    c.Fields.Insert(1, shape);
                }
                ReadGeometry(e, shape.Geometry);
                if (c.FeatureType == esriFeatureType.esriFTAnnotation)
                {
                    int at = c.Fields.IndexOf(shape) + 1;
                    foreach (var f in Fields.DataOf(new ESRI.ArcGIS.Carto.AnnotationFeatureClassDescription().RequiredFields))
                        if (c.Field(f.Name) == null) c.Fields.Insert(at++, f);
                    if (!c.HasSubtypeField)
                    {
                        c.SubtypeField = "ANNOTATIONCLASSID";
                        foreach (var l in c.Anno.Labels) c.Subtypes.Add(new SubtypeData { Code = l.Id, Name = l.Name });
                        c.DefaultSubtype = c.Anno.Labels.Select(l => l.Id).FirstOrDefault();
                    }
                }
            }

            c.FillSubtypes();
            foreach (var st in c.Subtypes)
                foreach (var kv in st.Fields)
                    if (c.Field(kv.Key) is FieldData sf && kv.Value.Default != "")
                        kv.Value.Default = Values.Text(Values.To(sf.Type, kv.Value.Default));

            foreach (var r in e.Elements("row"))
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var a in r.Attributes())
                {
                    string fname = XmlConvert.DecodeName(a.Name.LocalName);
                    var f = c.Field(fname) ?? throw StoreError.Com("a row of " + c.Name + " has a value for '" + fname + "', which is not a field");
                    row[f.Name] = Values.To(f.Type, a.Value);
                }
                c.Rows.Add(row);
            }
            NumberRows(c);
            return c;
        }

        /// <summary>Gives rows without an object id the next free one.</summary>
        internal static void NumberRows(ClassData c)
        {
            var oid = c.OidField;
            if (oid == null) return;
            int next = c.Rows.Select(r => r.TryGetValue(oid.Name, out var v) && v != null ? Convert.ToInt32(v) : 0).DefaultIfEmpty(0).Max() + 1;
            foreach (var r in c.Rows)
                if (!r.TryGetValue(oid.Name, out var v) || v == null) r[oid.Name] = next++;
        }

        static AnnoData ReadAnno(XElement e)
        {
            var a = new AnnoData
            {
                LinkedClass = string.IsNullOrEmpty(A(e, "linkedClass")) ? null : A(e, "linkedClass"),
                ReferenceScale = D(e, "referenceScale", 0),
                Units = A(e, "units") == null ? null : Xml.EnumText(ParseEnum<ESRI.ArcGIS.esriSystem.esriUnits>(A(e, "units"), "esri", "unit"), "esri"),
                AutoCreate = B(e, "autoCreate", true),
                UpdateOnShapeChange = B(e, "updateOnShapeChange", true),
                RequireSymbolId = B(e, "requireSymbolId", false),
            };
            int index = 0;
            foreach (var x in e.Elements())
            {
                if (x.Name.LocalName == "symbol")
                {
                    var sym = new TextSymbol
                    {
                        Size = D(x, "size", 8),
                        Color = new RgbColorClass { RGB = ParseColor(A(x, "color")) },
                        MaskStyle = ParseEnum<esriMaskStyle>(A(x, "mask") ?? "None", "esriMS", "mask style"),
                        MaskSize = D(x, "maskSize", 0),
                    };
                    sym.Font = new StdFont { Name = A(x, "font") ?? "Arial", Size = (decimal)sym.Size };
                    var se = new SymbolEntry { Id = I(x, "id", a.Symbols.Count), Name = A(x, "name") ?? "", Symbol = sym };
                    if (a.Symbols.Any(s => s.Id == se.Id)) throw StoreError.Com("two symbols with id " + se.Id);
                    a.Symbols.Add(se);
                }
                else if (x.Name.LocalName == "labelClass")
                {
                    string engine = A(x, "engine") ?? "VBScript";
                    if (!new[] { "VBScript", "JScript", "Python" }.Any(n => Store.Same(n, engine)))
                        throw StoreError.Com("unknown label expression engine '" + engine + "' (VBScript, JScript or Python)");
                    a.Labels.Add(new LabelClassData
                    {
                        Id = I(x, "id", index),
                        Name = A(x, "name") ?? "Default",
                        SymbolId = I(x, "symbol", 0),
                        Where = A(x, "where") ?? "",
                        Expression = A(x, "expression") ?? "",
                        Engine = new[] { "VBScript", "JScript", "Python" }.First(n => Store.Same(n, engine)),
                        Simple = B(x, "simple", true),
                        Unplaced = B(x, "unplaced", true),
                        Maplex = B(x, "maplex", false),
                        NeverRemove = B(x, "neverRemove", false),
                    });
                    index++;
                }
                else throw StoreError.Com("<" + x.Name.LocalName + "> cannot be in <annotation>");
            }
            return a;
        }

        static RelData ReadRel(XElement e, string dataset)
        {
            var r = new RelData
            {
                Name = Req(e, "name"),
                Origin = Req(e, "origin"),
                Destination = Req(e, "destination"),
                ForwardLabel = A(e, "forwardLabel") ?? "",
                BackwardLabel = A(e, "backwardLabel") ?? "",
                Cardinality = ParseEnum<esriRelCardinality>(A(e, "cardinality") ?? "OneToMany", "esriRelCardinality", "cardinality"),
                Notification = ParseEnum<esriRelNotification>(A(e, "notification") ?? "None", "esriRelNotification", "notification"),
                Composite = B(e, "composite", false),
                Attributed = B(e, "attributed", false),
                Attachment = B(e, "attachment", false),
                OriginPK = A(e, "originPrimaryKey") ?? "",
                OriginFK = A(e, "originForeignKey") ?? "",
                DestPK = A(e, "destinationPrimaryKey") ?? "",
                DestFK = A(e, "destinationForeignKey") ?? "",
                Dataset = dataset,
            };
            foreach (var x in e.Elements())
            {
                if (x.Name.LocalName == "field") r.Fields.Add(ReadField(x, r.Name));
                else if (x.Name.LocalName == "arcfm") r.ArcFM = new XElement(x);
                else throw StoreError.Com("<" + x.Name.LocalName + "> cannot be in <relationshipClass>");
            }
            return r;
        }

        static NetworkData ReadNetwork(XElement e, string dataset)
        {
            var n = new NetworkData { Name = Req(e, "name"), Dataset = dataset, OrphanJunction = A(e, "orphanJunctionClass") };
            foreach (var x in e.Elements())
            {
                switch (x.Name.LocalName)
                {
                    case "class": n.Classes.Add(Req(x, "name")); break;
                    case "edgeRule":
                        var er = new EdgeRuleData
                        {
                            FromClass = Req(x, "fromClass"), FromSubtype = I(x, "fromSubtype", 0),
                            ToClass = Req(x, "toClass"), ToSubtype = I(x, "toSubtype", 0),
                            DefaultClass = A(x, "defaultJunctionClass"), DefaultSubtype = I(x, "defaultJunctionSubtype", 0),
                        };
                        foreach (var j in x.Elements())
                        {
                            if (j.Name.LocalName != "junction") throw StoreError.Com("<" + j.Name.LocalName + "> cannot be in <edgeRule>");
                            er.Junctions.Add(new JunctionRef { Class = Req(j, "class"), Subtype = I(j, "subtype", 0) });
                        }
                        n.EdgeRules.Add(er);
                        break;
                    case "junctionRule":
                        n.JunctionRules.Add(new JunctionRuleData
                        {
                            EdgeClass = Req(x, "edgeClass"), EdgeSubtype = I(x, "edgeSubtype", 0),
                            JunctionClass = Req(x, "junctionClass"), JunctionSubtype = I(x, "junctionSubtype", 0),
                            EdgeMin = I(x, "edgeMin", 0), EdgeMax = I(x, "edgeMax", 1),
                            JunctionMin = I(x, "junctionMin", 0), JunctionMax = I(x, "junctionMax", 1),
                            Default = B(x, "default", false),
                        });
                        break;
                    default: throw StoreError.Com("<" + x.Name.LocalName + "> cannot be in <geometricNetwork>");
                }
            }
            return n;
        }

        // ---- write
        internal static XElement Write(Store s)
        {
            var root = new XElement("geodatabase");
            foreach (var d in s.Domains) root.Add(WriteDomain(d));
            foreach (var fds in s.Datasets)
            {
                var x = new XElement("featureDataset", new XAttribute("name", fds.Name));
                if (fds.SR != null && fds.SR.Text.Trim() != "") x.Add(WriteSR(fds.SR));
                foreach (var c in s.Classes.Where(c => Store.Same(c.Dataset, fds.Name))) x.Add(WriteClass(c));
                foreach (var r in s.Relationships.Where(r => Store.Same(r.Dataset, fds.Name))) x.Add(WriteRel(r));
                foreach (var n in s.Networks.Where(n => Store.Same(n.Dataset, fds.Name))) x.Add(WriteNetwork(n));
                root.Add(x);
            }
            foreach (var c in s.Classes.Where(c => c.Dataset == null)) root.Add(WriteClass(c));
            foreach (var r in s.Relationships.Where(r => r.Dataset == null)) root.Add(WriteRel(r));
            return root;
        }

        static XElement WriteSR(SpatialRefData sr)
        {
            var x = new XElement("spatialReference", sr.Text);
            Put(x, "wkid", sr.Wkid, 0);
            return x;
        }

        static XElement WriteDomain(DomainData d)
        {
            var x = new XElement(d.Coded ? "codedValueDomain" : "rangeDomain", new XAttribute("name", d.Name), new XAttribute("type", EnumText(d.FieldType, "esriFieldType")));
            Put(x, "description", d.Description, "");
            Put(x, "owner", d.Owner, "");
            if (d.Coded)
                foreach (var c in d.Codes) x.Add(new XElement("code", new XAttribute("value", Values.Text(c.Value) ?? ""), new XAttribute("name", c.Name ?? "")));
            else
            {
                Put(x, "min", Values.Text(d.Min));
                Put(x, "max", Values.Text(d.Max));
            }
            return x;
        }

        static XElement WriteField(FieldData f)
        {
            var x = new XElement("field", new XAttribute("name", f.Name), new XAttribute("type", EnumText(f.Type, "esriFieldType")));
            var def = FieldData.Make(f.Name, f.Type);
            if (f.Alias != null && f.Alias != f.Name) Put(x, "alias", f.Alias);
            Put(x, "length", f.Length, def.Length);
            Put(x, "precision", f.Precision, 0);
            Put(x, "scale", f.Scale, 0);
            Put(x, "nullable", f.Nullable, def.Nullable);
            Put(x, "required", f.Required, def.Required);
            Put(x, "editable", f.Editable, def.Editable);
            Put(x, "domain", f.Domain);
            Put(x, "default", f.Default);
            if (f.ModelNames.Count > 0) Put(x, "modelNames", string.Join(",", f.ModelNames));
            if (f.Geometry != null)
            {
                Put(x, "shapeType", EnumText(f.Geometry.GeometryType, "esriGeometry"));
                Put(x, "hasM", f.Geometry.HasM, false);
                Put(x, "hasZ", f.Geometry.HasZ, false);
            }
            return x;
        }

        static XElement WriteClass(ClassData c)
        {
            var x = new XElement(c.IsFeatureClass ? "featureClass" : "table", new XAttribute("name", c.Name));
            if (c.Alias != null && c.Alias != c.Name) Put(x, "alias", c.Alias);
            Put(x, "id", c.Id);
            if (c.IsFeatureClass)
            {
                Put(x, "featureType", EnumText(c.FeatureType, "esriFT"), "Simple");
                Put(x, "ancillaryRole", EnumText(c.AncillaryRole, "esriNCAR"), "None");
            }
            Put(x, "versioned", c.Versioned, false);
            Put(x, "versionedView", c.VersionedView);
            Put(x, "archiving", c.Archiving, false);
            Put(x, "clsid", c.Clsid, c.IsFeatureClass ? "esriGeoDatabase.Feature" : "esriGeoDatabase.Object");
            Put(x, "extclsid", c.ExtClsid);
            if (c.ModelNames.Count > 0) Put(x, "modelNames", string.Join(",", c.ModelNames));
            if (c.SR != null && c.SR.Text.Trim() != "" && c.Dataset == null) x.Add(WriteSR(c.SR));
            foreach (var f in c.Fields) x.Add(WriteField(f));
            if (c.HasSubtypeField || c.Subtypes.Count > 0)
            {
                var st = new XElement("subtypes", new XAttribute("field", c.SubtypeField ?? ""));
                Put(st, "default", c.DefaultSubtype, 0);
                foreach (var s in c.Subtypes)
                {
                    var sx = new XElement("subtype", new XAttribute("code", s.Code), new XAttribute("name", s.Name));
                    foreach (var f in c.Fields)
                    {
                        if (!s.Fields.TryGetValue(f.Name, out var v)) continue;
                        var fx = new XElement("field", new XAttribute("name", f.Name));
                        Put(fx, "domain", v.Domain, f.Domain ?? "");
                        Put(fx, "default", v.Default, f.Default ?? "");
                        if (fx.Attributes().Count() > 1) sx.Add(fx);
                    }
                    st.Add(sx);
                }
                x.Add(st);
            }
            foreach (var ix in c.Indexes)
            {
                var ixx = new XElement("index");
                Put(ixx, "name", ix.Name, "");
                Put(ixx, "fields", string.Join(",", ix.Fields));
                Put(ixx, "unique", ix.Unique, false);
                Put(ixx, "ascending", ix.Ascending, true);
                x.Add(ixx);
            }
            var t = c.Tracking;
            if (t.Enabled || t.Creator != null || t.CreatedAt != null || t.Editor != null || t.EditedAt != null)
            {
                var tx = new XElement("editorTracking");
                Put(tx, "enabled", t.Enabled, true);
                Put(tx, "creator", t.Creator);
                Put(tx, "createdAt", t.CreatedAt);
                Put(tx, "editor", t.Editor);
                Put(tx, "editedAt", t.EditedAt);
                Put(tx, "utc", t.Utc, true);
                x.Add(tx);
            }
            if (c.Anno != null) x.Add(WriteAnno(c.Anno));
            if (c.ArcFM != null) x.Add(new XElement(c.ArcFM));
            foreach (var r in c.Rows)
            {
                var rx = new XElement("row");
                foreach (var f in c.Fields)
                {
                    // Geometry, Blob and Raster values stay in the in-memory rows but are never
                    // written. They are therefore lost once the file is read again, whereas a real
                    // geodatabase keeps shapes and binary values.
                    if (f.Type == esriFieldType.esriFieldTypeGeometry || f.Type == esriFieldType.esriFieldTypeBlob || f.Type == esriFieldType.esriFieldTypeRaster) continue;
                    if (r.TryGetValue(f.Name, out var v) && Values.Text(v) != null)
                        rx.SetAttributeValue(XmlConvert.EncodeLocalName(f.Name), Values.Text(v));
                }
                x.Add(rx);
            }
            return x;
        }

        static XElement WriteAnno(AnnoData a)
        {
            var x = new XElement("annotation");
            Put(x, "linkedClass", a.LinkedClass);
            Put(x, "referenceScale", a.ReferenceScale, 0d);
            Put(x, "units", a.Units);
            Put(x, "autoCreate", a.AutoCreate, true);
            Put(x, "updateOnShapeChange", a.UpdateOnShapeChange, true);
            Put(x, "requireSymbolId", a.RequireSymbolId, false);
            foreach (var s in a.Symbols)
            {
                var sx = new XElement("symbol", new XAttribute("id", s.Id));
                Put(sx, "name", s.Name, "");
                Put(sx, "font", s.Symbol.Font?.Name ?? "");
                Put(sx, "size", s.Symbol.Size);
                Put(sx, "color", ColorText(s.Symbol.Color?.RGB ?? 0));
                Put(sx, "mask", EnumText(s.Symbol.MaskStyle, "esriMS"), "None");
                Put(sx, "maskSize", s.Symbol.MaskSize, 0d);
                x.Add(sx);
            }
            foreach (var l in a.Labels)
            {
                var lx = new XElement("labelClass", new XAttribute("id", l.Id), new XAttribute("name", l.Name ?? ""));
                Put(lx, "symbol", l.SymbolId);
                Put(lx, "where", l.Where, "");
                Put(lx, "expression", l.Expression, "");
                Put(lx, "engine", l.Engine, "VBScript");
                Put(lx, "simple", l.Simple, true);
                Put(lx, "unplaced", l.Unplaced, true);
                Put(lx, "maplex", l.Maplex, false);
                Put(lx, "neverRemove", l.NeverRemove, false);
                x.Add(lx);
            }
            return x;
        }

        static XElement WriteRel(RelData r)
        {
            var x = new XElement("relationshipClass", new XAttribute("name", r.Name), new XAttribute("origin", r.Origin), new XAttribute("destination", r.Destination));
            Put(x, "forwardLabel", r.ForwardLabel, "");
            Put(x, "backwardLabel", r.BackwardLabel, "");
            Put(x, "cardinality", EnumText(r.Cardinality, "esriRelCardinality"));
            Put(x, "notification", EnumText(r.Notification, "esriRelNotification"), "None");
            Put(x, "composite", r.Composite, false);
            Put(x, "attributed", r.Attributed, false);
            Put(x, "originPrimaryKey", r.OriginPK, "");
            Put(x, "originForeignKey", r.OriginFK, "");
            Put(x, "destinationPrimaryKey", r.DestPK, "");
            Put(x, "destinationForeignKey", r.DestFK, "");
            Put(x, "attachment", r.Attachment, false);
            foreach (var f in r.Fields) x.Add(WriteField(f));
            if (r.ArcFM != null) x.Add(new XElement(r.ArcFM));
            return x;
        }

        static XElement WriteNetwork(NetworkData n)
        {
            var x = new XElement("geometricNetwork", new XAttribute("name", n.Name));
            Put(x, "orphanJunctionClass", n.OrphanJunction);
            foreach (var c in n.Classes) x.Add(new XElement("class", new XAttribute("name", c)));
            foreach (var r in n.EdgeRules)
            {
                var rx = new XElement("edgeRule", new XAttribute("fromClass", r.FromClass), new XAttribute("fromSubtype", r.FromSubtype),
                    new XAttribute("toClass", r.ToClass), new XAttribute("toSubtype", r.ToSubtype));
                if (r.DefaultClass != null) { Put(rx, "defaultJunctionClass", r.DefaultClass); Put(rx, "defaultJunctionSubtype", r.DefaultSubtype); }
                foreach (var j in r.Junctions) rx.Add(new XElement("junction", new XAttribute("class", j.Class), new XAttribute("subtype", j.Subtype)));
                x.Add(rx);
            }
            foreach (var r in n.JunctionRules)
            {
                var rx = new XElement("junctionRule", new XAttribute("edgeClass", r.EdgeClass), new XAttribute("edgeSubtype", r.EdgeSubtype),
                    new XAttribute("junctionClass", r.JunctionClass), new XAttribute("junctionSubtype", r.JunctionSubtype));
                Put(rx, "edgeMin", r.EdgeMin); Put(rx, "edgeMax", r.EdgeMax);
                Put(rx, "junctionMin", r.JunctionMin); Put(rx, "junctionMax", r.JunctionMax);
                Put(rx, "default", r.Default, false);
                x.Add(rx);
            }
            return x;
        }
    }
}
