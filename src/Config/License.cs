/*
 * Maps the license element's level attribute onto Level.
 */
using System.Xml.Serialization;

namespace SelviTix.Modeler.Core.Config
{
    public class License
    {
        [XmlAttribute("level")]
        public string Level { get; set; }
    }
}
