// Stand-in for ESRI ArcObjects (carto: annotation): the class extension of an annotation feature
// class (linked class, reference scale, creation settings, symbol collection, label classes), label
// engine properties (standard and Maplex), the annotation layer factory that creates annotation
// feature classes, and the annotation feature class description. The label expression engines are
// in Expressions.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface IAnnotateLayerProperties
    {
        string Class { get; set; }
        string WhereClause { get; set; }
        bool CreateUnplacedElements { get; }
    }
    public interface IAnnotateLayerPropertiesCollection { }
    public interface IAnnotateLayerPropertiesCollection2
    {
        int Count { get; }
        void QueryItem(int index, out IAnnotateLayerProperties properties, out int annotationClassID);
        IAnnotateLayerProperties get_Properties(int index);
        int Add(IAnnotateLayerProperties properties);
    }
    public interface IAnnotationClassExtension
    {
        IFeatureClass LinkedFeatureClass { get; }
        bool AllowSymbolOverrides { get; }
        bool AutoCreate { get; }
        bool UpdateOnShapeChange { get; }
        double ReferenceScale { get; }
        ISymbolCollection SymbolCollection { get; }
        object AnnoProperties { get; }
    }
    public interface IAnnoClassAdmin3
    {
        bool AutoCreate { set; }
        bool RequireSymbolID { set; }
        bool UpdateOnShapeChange { set; }
        void UpdateProperties();
    }
    public interface IDimensionClassExtension { }
    public interface IAnnotationLayer { }
    public interface IFeatureLayer { IFeatureClass FeatureClass { get; } }
    public interface IOverposterProperties { }
    public interface IGraphicsLayerScale { double ReferenceScale { set; } esriUnits Units { set; } }
    public interface IAnnotationLayerFactory
    {
        IAnnotationLayer CreateAnnotationLayer(IFeatureWorkspace workspace, IFeatureDataset featureDataset, string className,
            IGeometryDef geometryDef, IFeatureClass sourceFeatureClass, IAnnotateLayerPropertiesCollection properties,
            IGraphicsLayerScale scale, ISymbolCollection symbols, bool autoCreate, bool updateOnShapeChange,
            bool requireSymbolID, bool useWaste, IOverposterProperties overposterProperties, string configKeyword);
    }
    public interface ILabelEngineLayerProperties { int SymbolID { get; } ITextSymbol Symbol { set; } }
    public interface ILabelEngineLayerProperties2
    {
        ITextSymbol Symbol { get; }
        string Expression { get; set; }
        IAnnotationExpressionEngine ExpressionParser { get; set; }
        int SymbolID { get; set; }
        object OverposterLayerProperties { get; }
        bool IsExpressionSimple { set; }
        int AnnotationClassID { set; }
    }
    public interface IMaplexOverposterLayerProperties { bool NeverRemoveLabel { get; set; } }

    /// <summary>A label class: name, where clause, expression and its engine, symbol id and the
    /// overposter (Maplex or standard) settings.</summary>
    public class LabelEngineLayerProperties : IAnnotateLayerProperties, ILabelEngineLayerProperties, ILabelEngineLayerProperties2
    {
        internal readonly LabelClassData Data;
        internal SymbolCollectionClass Collection;   // the working collection of a stored class

        public LabelEngineLayerProperties() : this(new LabelClassData(), null) { }
        internal LabelEngineLayerProperties(LabelClassData data, SymbolCollectionClass collection) { Data = data; Collection = collection; }

        internal static LabelEngineLayerProperties Make(LabelClassData data, SymbolCollectionClass collection) =>
            data.Maplex ? new MaplexLabelEngineLayerProperties(data, collection) : new LabelEngineLayerProperties(data, collection);

        public string Class { get => Data.Name; set => Data.Name = value ?? ""; }
        public string WhereClause { get => Data.Where; set => Data.Where = value ?? ""; }
        public bool CreateUnplacedElements => Data.Unplaced;
        public string Expression { get => Data.Expression; set => Data.Expression = value ?? ""; }
        public bool IsExpressionSimple { set => Data.Simple = value; }
        public int AnnotationClassID { set => Data.Id = value; }
        public int SymbolID { get => Data.SymbolId; set => Data.SymbolId = value; }

        SymbolEntry Stored => Collection?.Entries.FirstOrDefault(e => e.Id == Data.SymbolId);

        /// <summary>The symbol of the label class: the collection's symbol of its id once the class
        /// is stored, else its own.</summary>
        public ITextSymbol Symbol
        {
            get => Stored?.Symbol ?? Data.OwnSymbol ?? (Data.OwnSymbol = new TextSymbol());
            set
            {
                var t = TextSymbol.From((ISymbol)value);
                var s = Stored;
                if (s != null) s.Symbol = t; else Data.OwnSymbol = t;
            }
        }

        public IAnnotationExpressionEngine ExpressionParser
        {
            get => AnnotationEngines.ByName(Data.Engine);
            set => Data.Engine = AnnotationEngines.ByName(value?.Name).Name;
        }

        /// <summary>
        /// A standard label class gets an object with no settings in this stub, unlike ArcObjects,
        /// whose standard overposter layer properties carry the placement settings.
        /// </summary>
        public object OverposterLayerProperties => Data.Maplex ? (object)new MaplexOverposterLayerProperties(Data) : new StandardOverposterLayerProperties();
    }

    public class MaplexLabelEngineLayerProperties : LabelEngineLayerProperties
    {
        public MaplexLabelEngineLayerProperties() : base(new LabelClassData { Maplex = true }, null) { }
        internal MaplexLabelEngineLayerProperties(LabelClassData data, SymbolCollectionClass collection) : base(data, collection) { }
    }

    internal class MaplexOverposterLayerProperties : IMaplexOverposterLayerProperties
    {
        readonly LabelClassData _d;
        internal MaplexOverposterLayerProperties(LabelClassData d) { _d = d; }
        public bool NeverRemoveLabel { get => _d.NeverRemove; set => _d.NeverRemove = value; }
    }

    internal class StandardOverposterLayerProperties { }

    public class AnnotateLayerPropertiesCollection : IAnnotateLayerPropertiesCollection, IAnnotateLayerPropertiesCollection2
    {
        internal readonly List<LabelEngineLayerProperties> Items = new List<LabelEngineLayerProperties>();

        public int Count => Items.Count;
        LabelEngineLayerProperties At(int i) => i >= 0 && i < Items.Count ? Items[i] : throw StoreError.Com("no annotation class at index " + i);
        public void QueryItem(int index, out IAnnotateLayerProperties properties, out int annotationClassID)
        {
            var p = At(index);
            properties = p;
            annotationClassID = p.Data.Id;
        }
        public IAnnotateLayerProperties get_Properties(int index) => At(index);
        public int Add(IAnnotateLayerProperties properties)
        {
            // Unlike ArcObjects, which accepts any IAnnotateLayerProperties, this stub only adds
            // its own LabelEngineLayerProperties and throws on anything else.
            if (!(properties is LabelEngineLayerProperties p)) throw StoreError.Com("only label engine layer properties can be added");
            Items.Add(p);
            return Items.Count - 1;
        }
    }

    /// <summary>The extension of a stored annotation class. It works on a copy of the stored
    /// annotation properties; UpdateProperties writes the copy back and saves.</summary>
    internal class AnnotationClassExtension : IAnnotationClassExtension, IAnnoClassAdmin3
    {
        readonly Workspace _ws;
        readonly ClassData _c;
        readonly AnnoData _work;
        readonly SymbolCollectionClass _symbols;
        readonly AnnotateLayerPropertiesCollection _props = new AnnotateLayerPropertiesCollection();

        internal AnnotationClassExtension(Workspace ws, ClassData c)
        {
            _ws = ws; _c = c;
            _work = c.Anno.Clone();
            _symbols = new SymbolCollectionClass(_work.Symbols);
            foreach (var l in _work.Labels) _props.Items.Add(LabelEngineLayerProperties.Make(l, _symbols));
        }

        public IFeatureClass LinkedFeatureClass =>
            string.IsNullOrEmpty(_work.LinkedClass) ? null : _ws.Wrap(_ws.Store.FindClass(_work.LinkedClass)) as IFeatureClass;
        public bool AllowSymbolOverrides => !_work.RequireSymbolId;
        public bool RequireSymbolID { set => _work.RequireSymbolId = value; }
        public bool AutoCreate { get => _work.AutoCreate; set => _work.AutoCreate = value; }
        public bool UpdateOnShapeChange { get => _work.UpdateOnShapeChange; set => _work.UpdateOnShapeChange = value; }
        public double ReferenceScale => _work.ReferenceScale;
        public ISymbolCollection SymbolCollection => _symbols;
        public object AnnoProperties => _props;

        public void UpdateProperties()
        {
            if (!_ws.Store.Classes.Contains(_c)) throw StoreError.Com(_c.Name + " no longer exists");
            _c.Anno = AnnotationLayers.Build(_work, _symbols.Entries, _props.Items);
            _ws.Store.Save();
        }
    }

    internal class DimensionClassExtension : IDimensionClassExtension { }

    internal static class AnnotationLayers
    {
        /// <summary>Stored annotation properties from settings, symbols and label classes; a label
        /// class whose symbol id is not in the collection adds its own symbol under that id.</summary>
        internal static AnnoData Build(AnnoData settings, IEnumerable<SymbolEntry> symbols, IEnumerable<LabelEngineLayerProperties> labels)
        {
            var a = settings.Clone();
            a.Symbols = symbols.Select(s => s.Clone()).ToList();
            a.Labels = new List<LabelClassData>();
            foreach (var p in labels)
            {
                var l = p.Data.Clone();
                if (a.Symbols.All(s => s.Id != l.SymbolId) && l.OwnSymbol != null)
                    a.Symbols.Add(new SymbolEntry { Id = l.SymbolId, Name = l.Name, Symbol = l.OwnSymbol.Clone() });
                l.OwnSymbol = null;
                if (a.Labels.Any(x => x.Id == l.Id)) throw StoreError.Com("two annotation classes with id " + l.Id);
                a.Labels.Add(l);
            }
            return a;
        }
    }

    public class GraphicsLayerScaleClass : IGraphicsLayerScale
    {
        internal double Scale;
        internal esriUnits? Unit;
        public double ReferenceScale { set => Scale = value; }
        public esriUnits Units { set => Unit = value; }
    }

    public class MaplexOverposterPropertiesClass : IOverposterProperties { }

    internal class AnnotationLayer : IAnnotationLayer, IFeatureLayer
    {
        internal AnnotationLayer(IFeatureClass fc) { FeatureClass = fc; }
        public IFeatureClass FeatureClass { get; }
    }

    public class FDOGraphicsLayerFactory : IAnnotationLayerFactory
    {
        /// <summary>Creates an annotation feature class with the annotation required fields, the
        /// label classes and symbols given, and one subtype (on ANNOTATIONCLASSID) per label class.</summary>
        public IAnnotationLayer CreateAnnotationLayer(IFeatureWorkspace workspace, IFeatureDataset featureDataset, string className,
            IGeometryDef geometryDef, IFeatureClass sourceFeatureClass, IAnnotateLayerPropertiesCollection properties,
            IGraphicsLayerScale scale, ISymbolCollection symbols, bool autoCreate, bool updateOnShapeChange,
            bool requireSymbolID, bool useWaste, IOverposterProperties overposterProperties, string configKeyword)
        {
            if (!(workspace is Workspace ws)) throw StoreError.Com("the workspace is not a stand-in workspace");
            var fields = (Fields)new AnnotationFeatureClassDescription().RequiredFields;
            var shape = fields.List.First(f => f.Type == esriFieldType.esriFieldTypeGeometry);
            if (geometryDef is GeometryDef g) shape.Geometry = g.Data.Clone();
            string dataset = (featureDataset as FeatureDataset)?.Data.Name;
            var labels = (properties as AnnotateLayerPropertiesCollection)?.Items ?? new List<LabelEngineLayerProperties>();
            var settings = new AnnoData
            {
                LinkedClass = (sourceFeatureClass as ObjectClassBase)?.Data.Name,
                ReferenceScale = (scale as GraphicsLayerScaleClass)?.Scale ?? 0,
                Units = (scale as GraphicsLayerScaleClass)?.Unit is esriUnits u ? Xml.EnumText(u, "esri") : null,
                AutoCreate = autoCreate, UpdateOnShapeChange = updateOnShapeChange, RequireSymbolId = requireSymbolID,
            };
            var anno = AnnotationLayers.Build(settings, (symbols as SymbolCollectionClass)?.Entries ?? new List<SymbolEntry>(), labels);

            // useWaste, overposterProperties and configKeyword are ignored in this stub, whereas
            // ArcObjects uses configKeyword as the storage keyword of the new class.
            var c = ws.CreateClass(className, dataset, fields, true, esriFeatureType.esriFTAnnotation, shape.Name, null, null);
            c.Anno = anno;
            c.SubtypeField = "ANNOTATIONCLASSID";
            foreach (var l in anno.Labels) c.AddSubtype(l.Id, l.Name);
            c.DefaultSubtype = anno.Labels.Count > 0 ? anno.Labels[0].Id : 0;
            ws.Store.Save();
            return new AnnotationLayer((IFeatureClass)ws.Wrap(c));
        }
    }

    /// <summary>The required fields of an annotation feature class.</summary>
    public class AnnotationFeatureClassDescription : IObjectClassDescription, IFeatureClassDescription
    {
        public IFields RequiredFields
        {
            get
            {
                // This stub gives only six fields, unlike the ArcObjects description, which also
                // includes fields such as the ELEMENT blob and the text formatting fields.
                var shape = FieldData.Make("SHAPE", esriFieldType.esriFieldTypeGeometry);
                shape.Geometry.GeometryType = esriGeometryType.esriGeometryPolygon;
                var text = FieldData.Make("TEXTSTRING", esriFieldType.esriFieldTypeString);
                text.Length = 255;
                return new Fields(new List<FieldData>
                {
                    FieldData.Make("OBJECTID", esriFieldType.esriFieldTypeOID), shape,
                    FieldData.Make("FEATUREID", esriFieldType.esriFieldTypeInteger),
                    FieldData.Make("ANNOTATIONCLASSID", esriFieldType.esriFieldTypeInteger),
                    FieldData.Make("SYMBOLID", esriFieldType.esriFieldTypeInteger),
                    text,
                }, null);
            }
        }
        public string ShapeFieldName => "SHAPE";
    }

    public class AnnotationFeatureClassDescriptionClass : AnnotationFeatureClassDescription { }
}
