/*
 * Merges two sources of settings: fixed data deserialized from settings.xml next to the executing
 * assembly, and per-user values in the current user's registry. The constructor sets default audit
 * field names and then calls LoadSettings, which overrides them from the registry and resolves
 * ProjectFolder. Save writes only the per-user values back. CurrentInstance lazily builds one
 * shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using SelviTix.Modeler.Core.Framework.Attributes;
using Microsoft.Win32;

namespace SelviTix.Modeler.Core.Config
{
    public class GDMSettings
    {
        #region Static Members

        /// <summary>
        /// Backing store for CurrentInstance. Because it is public, other code can replace or clear
        /// the cached instance.
        /// </summary>
        public static GDMSettings _settings;

        #endregion

        private GDMConfigFileSettings _configSettings;

        public GDMSettings()
        {
            EditorField = "UPDATEUSER";
            EditDateField = "UPDATEDATE";
            CreatorField = "CREATEUSER";
            CreateDateField = "CREATEDATE";
            // Must run after the defaults above, because LoadSettings passes them to the registry
            // reads as fallbacks when a value is absent.
            LoadSettings();
        }
        #region Properties
        /// <summary>
        /// These three delegate to the deserialized file, so they always reflect settings.xml and
        /// Save never persists them.
        /// </summary>
        public RDBMSSettings RDBMSSettings => _configSettings.RDBMSSettings;

        public List<Extension> Extensions => _configSettings.Extensions;

        public License License => _configSettings.License;

        public string ProjectFolder { get; set; }

        public string EditorField { get; set; }

        public string EditDateField { get; set; }

        public string CreatorField { get; set; }

        public string CreateDateField { get; set; }

        public bool ShowReportOnlyFields { get; set; }
        public bool ExportRequiredFields { get; set; }

        internal ExcelColumn.ExportType ExportType => ShowReportOnlyFields ? ExcelColumn.ExportType.FullReport : ExcelColumn.ExportType.Baseline;

        #endregion

        public void Save()
        {
            const string settingsKey = "Software\\OBLAVO\\GeoDataModeler";
            // Opened writable; if the key does not exist yet it is created with a read-write
            // subtree.
            var mainKey = Registry.CurrentUser.OpenSubKey(settingsKey, true);
            if (mainKey == null)
            {
                mainKey = Registry.CurrentUser.CreateSubKey(settingsKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            mainKey.SetValue("ProjectFolder", ProjectFolder);
            // CreateSubKey also opens an existing Settings subkey, so repeated saves overwrite the
            // same values.
            var appSettings = mainKey.CreateSubKey("Settings");

            appSettings.SetValue("CreatorField", CreatorField);
            appSettings.SetValue("CreateDateField", CreateDateField);
            appSettings.SetValue("EditorField", EditorField);
            appSettings.SetValue("EditDateField", EditDateField);

            // Flags are stored as 1 or 0, which matches the int comparison in LoadSettings.
            appSettings.SetValue("ShowReportOnlyFields", ShowReportOnlyFields ? 1 : 0);
            appSettings.SetValue("ExportRequiredFields", ExportRequiredFields ? 1 : 0);

            appSettings.Close();
            mainKey.Close();
        }

        /// <summary>
        /// Throws if settings.xml is missing or cannot be deserialized, and this makes the
        /// constructor and CurrentInstance fail as well.
        /// </summary>
        private void LoadSettings()
        {
            var settingsFile = new XmlSerializer(typeof(GDMConfigFileSettings));
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var settingsPath = Path.Combine(directory, "settings.xml");
            using (var settingsStream = new StreamReader(settingsPath))
                _configSettings = (GDMConfigFileSettings) settingsFile.Deserialize(settingsStream);

            var settingsRegKey = Registry.CurrentUser.OpenSubKey("Software\\OBLAVO\\GeoDataModeler");
            var projectsDir = "";

            if (settingsRegKey != null)
            {
                projectsDir = (string) settingsRegKey.GetValue("ProjectFolder","");

                var appSettings = settingsRegKey.OpenSubKey("Settings");
                if (appSettings != null)
                {
                    CreatorField = (string) appSettings.GetValue("CreatorField", CreatorField);
                    CreateDateField = (string)appSettings.GetValue("CreateDateField", CreateDateField);
                    EditorField = (string)appSettings.GetValue("EditorField", EditorField);
                    EditDateField =(string) appSettings.GetValue("EditDateField", EditDateField);

                    // A missing value reads as 0, so a flag is true only when it is stored as
                    // exactly 1.
                    ShowReportOnlyFields = (int) appSettings.GetValue("ShowReportOnlyFields", 0) == 1;
                    ExportRequiredFields = (int) appSettings.GetValue("ExportRequiredFields", 0) == 1;
                    appSettings.Close();
                }

                settingsRegKey.Close();
            }

            // A missing or empty ProjectFolder value falls back to a "GeoData Modeler Projects"
            // folder under the user's Personal folder.
            if (projectsDir == "")
                projectsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "GeoData Modeler Projects");
            ProjectFolder = projectsDir;
        }


        /// <summary>
        /// The first access constructs the instance and reads settings.xml and the registry at that
        /// point; later calls return the cached object.
        /// </summary>
        public static GDMSettings CurrentInstance => _settings ?? (_settings = new GDMSettings());
    }
}
