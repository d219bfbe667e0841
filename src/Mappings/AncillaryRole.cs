/*
 * Maps the two network ancillary roles to display names and back through BaseMapping.
 */
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Mappings
{
    internal class AncillaryRole: BaseMapping<esriNetworkClassAncillaryRole>
    {
        public AncillaryRole()
        {
            _dictionary.Add(esriNetworkClassAncillaryRole.esriNCARNone, "None");
            _dictionary.Add(esriNetworkClassAncillaryRole.esriNCARSourceAndSink, "Source and Sink");
        }
    }
}
