using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Errors
{
    /// <summary>
    /// Provides methods for interpreting specific error codes from various models and utilities
    /// used within the modeler.
    /// </summary>
    public static partial class ESRIErrorCodeInterpreter
    {
        /// <summary>
        /// Known errors, grouped by their source and keyed by error code.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, EsriError>> ErrorMessages = new Dictionary<string, Dictionary<int, EsriError>>
        {
            //Nested dictionary to hold solid state ESRI Geoprocessing errors.
            {"ESRI", new Dictionary<int, EsriError>
            {
                { 210233, new EsriError
                    {
                        Id = 210233,
                        Resolution = "The ArcGIS Data Interoperability extension is required to complete this process. Review if this extension was disabled by the change to SelviTix.Modeler.Core version 1.0.3.",
                        Notes = "Enable the ArcGIS Server tab and Spatial Analyst extension within ArcGIS Administrator and ensure this tool is within Liink’s Toolbox or ArcGIS Server option is digitally pointing it there.",
                        Source = "ESRI"
                    }}
            }}
        };

        /// <summary>
        /// Maps error codes to the source they belong to.
        /// </summary>
        private static readonly Dictionary<string, string> SourceMap = new Dictionary<string, string>
        {
            {"640", "LR"},
            {"700", "LR"},
            {"900", "LR"},
            {"999990", "LR"},
            {"161001", "ESRI"},
            {"210233", "ESRI"},
            {"120001", "EGDR"},
            {"999999", "h2o"},
        };
    }
}
