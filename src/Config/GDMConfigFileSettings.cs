/*
 * XML shape of settings.xml as GDMSettings deserializes it: a settings root holding rdbmssettings,
 * an extensions list of extension items, and license.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelviTix.Modeler.Core.Config
{
    [XmlRoot("settings")]
    public class GDMConfigFileSettings
    {
        [XmlElement("rdbmssettings")]
        public RDBMSSettings RDBMSSettings { get; set; } = null;

        [XmlArray("extensions")]
        [XmlArrayItem("extension", typeof(Extension))]
        public List<Extension> Extensions { get; set; }
        
        [XmlElement("license")]
        public License License { get; set; }
    }
}
