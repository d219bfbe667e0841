using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Processors
{
    /// <summary>
    /// One of the four fields editor tracking writes to; Length applies to text fields only.
    /// </summary>
    public class EditorTrackingField
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public esriFieldType Type { get; set; }
        public int Length { get; set; }
    }
}
