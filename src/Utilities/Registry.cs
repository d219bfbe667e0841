/*
 * Holds a constant registry subkey path for the application.
 */
using ESRI.ArcGIS.Geodatabase;
using System;
using static System.Environment;

namespace SelviTix.Modeler.Core.Utilities
{
    internal class Registry
    {
        public const string APPKEY = @"Software\OBLAVO\GeoDataModeler";

    }
}
