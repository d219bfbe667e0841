/*
 * Bundles the runtime context handed to processors. ArcFM support, the initialized license product
 * and the settings are fixed at construction, while the run mode, spreadsheet path and secondary
 * project can be changed afterwards.
 */
using SelviTix.Modeler.Core.Config;
using ESRI.ArcGIS.esriSystem;

namespace SelviTix.Modeler.Core.API
{
    public class GDMEnvironment
    {
        public ILogger Logger { get; set; }
        public GDMEnvironment(bool supportsArcFM, esriLicenseProductCode initializedLicense, GDMSettings settings)
        {
            SupportsArcFM = supportsArcFM;
            Settings = settings;
            InitializedLicense = initializedLicense;
        }

        public bool SupportsArcFM { get; private set; }
        public esriLicenseProductCode InitializedLicense { get; private set; }

        public GDMSettings Settings { get; private set; }

        /// <summary>
        /// Unless it is assigned, this is Output, the enum's first value.
        /// </summary>
        public ApplicationMode Mode { get; set; }

        public string Spreadsheet { get; set; }

        public GDMProject SecondaryDB { get; set; }
    }

    public enum ApplicationMode
    {
        Output,CompareDBtoSS,CompareDBtoDB,UpdateDBFromSS,UpdateDBFromDB
    }
}
