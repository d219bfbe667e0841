/*
 * Maps an extension element's dllpath attribute onto DLLPath.
 */
using System.Xml.Serialization;

namespace SelviTix.Modeler.Core.Config
{
    public class Extension
    {
        [XmlAttribute("dllpath")]
        public string DLLPath { get; set; }
    }
}
