using System.Xml.Serialization;

namespace SelviTix.Modeler.Core.Config
{
    /// <summary>
    /// Holds the optional oracle and sqlserver elements of rdbmssettings; either one stays null
    /// when its element is absent.
    /// </summary>
    public class RDBMSSettings
    {
        [XmlElement("oracle")]
        public RDBMS OracleSettings { get; set; } = null;

        [XmlElement("sqlserver")]
        public RDBMS SqlServerSettings { get; set; } = null;
    }
}
