/*
 * Maps each of the nine listed geodatabase feature types to a display name, such as esriFTSimple
 * to Simple Feature. ValueToString throws for any other type, and StringToValue accepts these
 * names in any letter case.
 */
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Mappings
{
    internal class FeatureTypes: BaseMapping<esriFeatureType>
    {
        public FeatureTypes()
        {
            _dictionary.Add(esriFeatureType.esriFTAnnotation, "Annotation");
            _dictionary.Add(esriFeatureType.esriFTComplexEdge, "Complex Edge");
            _dictionary.Add(esriFeatureType.esriFTComplexJunction, "Complex Junction");
            _dictionary.Add(esriFeatureType.esriFTCoverageAnnotation, "Coverage Annotation");
            _dictionary.Add(esriFeatureType.esriFTDimension, "Dimension");
            _dictionary.Add(esriFeatureType.esriFTRasterCatalogItem, "Raster Catalog Item");
            _dictionary.Add(esriFeatureType.esriFTSimple, "Simple Feature");
            _dictionary.Add(esriFeatureType.esriFTSimpleEdge, "Simple Edge");
            _dictionary.Add(esriFeatureType.esriFTSimpleJunction, "Simple Junction");
        }
    }
}
