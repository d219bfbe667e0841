using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SelviTix.Modeler.Core.Errors
{
    public static partial class ESRIErrorCodeInterpreter
    {
        private static readonly Dictionary<string, Dictionary<int, EsriError>> ErrorMessages;
        private static readonly Dictionary<string, string> SourceMap;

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
