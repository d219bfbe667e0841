using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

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

        /// <summary>
        /// An alias in SourceMap always wins, even over a source that has its own table; any other
        /// source without a table falls back to the geodatabase table.
        /// </summary>
        private static string ReMapSourceFromString(string source)
        {
            if (SourceMap.ContainsKey(source))
                return SourceMap[source];
            if (!ErrorMessages.ContainsKey(source))
            {
                return "ESRI.ArcGIS.Geodatabase";
            }

            return source;
        }

        /// <summary>
        /// Lookup is by source and then by the HRESULT in ErrorCode, so one code can read
        /// differently per source. A known message beats defaultMessage, which beats ex.Message.
        /// </summary>
        public static string GetComExceptionMessage(COMException ex, string defaultMessage = null)
        {
            // A null or empty Source skips the tables entirely, since ReMapSourceFromString would
            // fail on a null dictionary key.
            if (!string.IsNullOrEmpty(ex.Source))
            {
                var remappedSource = ReMapSourceFromString(ex.Source);

                if (ErrorMessages.ContainsKey(remappedSource))
                {
                    var sourceDictionary = ErrorMessages[remappedSource];
                    if (sourceDictionary.ContainsKey(ex.ErrorCode))
                        return sourceDictionary[ex.ErrorCode].ToString();
                }
            }

            if (!string.IsNullOrEmpty(defaultMessage))
                return defaultMessage;

            return ex.Message;
        }
    }
}
