// Stand-in for ESRI ArcObjects (system, runtime, catalog, geoprocessing and stdole): names, property
// sets, UIDs, licence and unit enums, the runtime in use, the GxCatalog interfaces (compile only:
// there is no catalog here) and the data elements of the geoprocessing utilities.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS
{
    /// <summary>The one product this stand-in is.</summary>
    public enum ProductCode { StandIn }

    public class RuntimeInfo
    {
        internal RuntimeInfo(ProductCode product, string version) { Product = product; Version = version; }
        public ProductCode Product { get; }
        public string Version { get; }
    }

    public static class RuntimeManager
    {
        public static RuntimeInfo ActiveRuntime { get; } = new RuntimeInfo(ProductCode.StandIn, "1.0");
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Licence levels that settings.xml can name in &lt;license level="..."/&gt;.</summary>
    public enum esriLicenseProductCode
    {
        esriLicenseProductCodeBasic, esriLicenseProductCodeStandard, esriLicenseProductCodeAdvanced, esriLicenseProductCodeArcServer
    }
    public enum esriUnits { esriFeet, esriMeters }

    public interface IName { object Open(); }
    public interface IEnumBSTR { void Reset(); string Next(); }
    public interface IPropertySet { void GetAllProperties(out object names, out object values); }
    public interface IUID { object Value { get; set; } }
    public interface UID : IUID { }
    public class UIDClass : UID { public object Value { get; set; } }

    /// <summary>Ordered NAME=VALUE pairs (an .sde connection file).</summary>
    internal class PropertySet : IPropertySet
    {
        internal readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();
        public void GetAllProperties(out object names, out object values)
        {
            names = Items.Select(p => p.Key).ToArray();
            values = Items.Select(p => (object)p.Value).ToArray();
        }
    }
}

namespace stdole
{
    public interface IFontDisp { string Name { get; set; } decimal Size { get; set; } }

    internal class StdFont : IFontDisp
    {
        public string Name { get; set; } = "Arial";
        public decimal Size { get; set; } = 8m;
        internal StdFont Clone() => (StdFont)MemberwiseClone();
    }
}

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxCatalog { object GetObjectFromFullName(string name, out int numFound); }
    public interface IGxDatabase { IWorkspaceName WorkspaceName { get; } }
    public interface IEnumGxObject { void Reset(); object Next(); }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    using ESRI.ArcGIS.esriSystem;

    public class GPUtilitiesClass
    {
        /// <summary>A data element for a table or feature class name, telling whether editor
        /// tracking is on for that class in the store.</summary>
        public IDataElement MakeDataElementFromNameObject(IName name)
        {
            var cls = name?.Open() as ObjectClassBase;
            if (cls == null) throw StoreError.Com("the name does not open a table or feature class");
            return new DETable(cls.Data.Tracking.Enabled);
        }
    }

    internal class DETable : IDataElement, IDETable, IDEEditorTracking
    {
        internal DETable(bool tracking) { EditorTrackingEnabled = tracking; }
        public bool EditorTrackingEnabled { get; }
    }
}
