// Stand-in for ESRI ArcObjects (geometry): spatial references kept as the text the store file holds
// (a WKT-like string such as PROJCS["NAD_1983_StatePlane_California_VI_FIPS_0406_Feet",...]) and
// its factory code. The name is the text between the first [" and the next ". Empty text is the
// unknown coordinate system, named "Unknown".
namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryNull, esriGeometryPoint, esriGeometryPolyline, esriGeometryPolygon }

    public interface ISpatialReferenceInfo { string Name { get; } }
    public interface ISpatialReference : ISpatialReferenceInfo { }
    public interface IESRISpatialReferenceGEN { void ExportToESRISpatialReference(out string text, out int factoryCode); }
    public interface ISpatialReferenceFactory
    {
        void CreateESRISpatialReference(string text, out ISpatialReference spatialReference, out int bytesRead);
    }

    internal class SpatialReference : ISpatialReference, IESRISpatialReferenceGEN
    {
        internal SpatialReference(string text, int factoryCode) { Text = text ?? ""; FactoryCode = factoryCode; }
        internal string Text { get; }
        internal int FactoryCode { get; }

        public string Name
        {
            get
            {
                if (Text.Trim() == "") return "Unknown";
                int start = Text.IndexOf("[\"");
                if (start < 0) return Text.Trim();
                int end = Text.IndexOf('"', start + 2);
                return end < 0 ? Text.Substring(start + 2) : Text.Substring(start + 2, end - start - 2);
            }
        }

        public void ExportToESRISpatialReference(out string text, out int factoryCode)
        {
            text = Text;
            factoryCode = FactoryCode;
        }
    }

    public class UnknownCoordinateSystem : ISpatialReference, IESRISpatialReferenceGEN
    {
        public string Name => "Unknown";
        public void ExportToESRISpatialReference(out string text, out int factoryCode) { text = ""; factoryCode = 0; }
    }

    public class SpatialReferenceEnvironment : ISpatialReferenceFactory
    {
        public void CreateESRISpatialReference(string text, out ISpatialReference spatialReference, out int bytesRead)
        {
            text = text ?? "";
            spatialReference = text.Trim() == "" ? (ISpatialReference)new UnknownCoordinateSystem() : new SpatialReference(text.Trim(), 0);
            bytesRead = text.Length;
        }
    }
}
