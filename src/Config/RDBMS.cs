/*
 * Database-platform settings taken from the sdeowner and database attributes of an oracle or
 * sqlserver element.
 */
using System.Xml.Serialization;

namespace SelviTix.Modeler.Core.Config
{
    public class RDBMS
    {
        [XmlAttribute("sdeowner")]
        public string SDEOwner { get; set; }

        [XmlAttribute("database")]
        public string SDEDatabase { get; set; }
    }
}
