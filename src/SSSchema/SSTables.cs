/*
 * Declares the header texts of the "Tables" sheet as const strings tagged with ExcelColumn.
 * Validation attributes state each column's allowed input. Feature Dataset and Spatial Reference
 * must match the Name column of another schema. Type and Geometry Type take fixed comma-separated
 * choices, and the flag columns are boolean.
 */
using SelviTix.Modeler.Core.Framework.Attributes;

namespace SelviTix.Modeler.Core.SSSchema
{
    [ExcelSheet("Tables")]
    public class SSTables : SSAbstract
    {
        [ExcelColumn]
        [RangeValidation(typeof(SSFeatureDatasets), "Name")]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string NAME = "Name";

        [ExcelColumn]
        public const string ALIAS = "Alias";

        /// <summary>
        /// The allowed values are given as one comma-separated string inside the attribute.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("Object Class,Feature Class,Dimension Feature Class,Other")]
        public const string TYPE = "Type";

        [ExcelColumn]
        [ValueValidation("Polyline,Polygon,Point,N/A")]
        public const string GEOMETRYTYPE = "Geometry Type";

        /// <summary>
        /// Points at the Name column of the SSSRs schema, the same way Feature Dataset points at
        /// SSFeatureDatasets.
        /// </summary>
        [ExcelColumn]
        [RangeValidation(typeof(SSSRs), "Name")]
        public const string SPATIALREFERENCE = "Spatial Reference";

        [ExcelColumn]
        [BoolValidation]
        public const string MVALUES = "Has M Values";

        [ExcelColumn]
        [BoolValidation]
        public const string ZVALUES = "Has Z Values";

        [ExcelColumn]
        [BoolValidation]
        public const string VERSIONED = "Versioned";

        [ExcelColumn]
        public const string VERSIONEDVIEWNAME = "Versioned View Name";

        [ExcelColumn]
        public const string GLOBALIDFIELD = "Global ID Field";

        [ExcelColumn]
        [BoolValidation]
        public const string ARCFMOBJECT = "ArcFM Object";

        [ExcelColumn]
        [BoolValidation]
        public const string EDITORTRACKING = "Editor Tracking";

        [ExcelColumn]
        [BoolValidation]
        public const string ISGEODATABASE = "Geodatabase Table";

        [ExcelColumn]
        [BoolValidation]
        public const string ARCHIVED = "Archived";

        [ExcelColumn]
        [BoolValidation]
        public const string ATTACHMENTS = "Attachments Enabled";

        [ExcelColumn]
        public const string SUBTYPEFIELD = "Subtype Field";

        [ExcelColumn]
        public const string GEOMETRICNETWORK = "Geometric Network";

        [ExcelColumn]
        public const string NETWORKROLE = "Network Role";

        [ExcelColumn]
        public const string ANCILLARYROLE = "Ancillary Role";

        [ExcelColumn]
        public const string ARCFMDISPLAYFIELD = "ArcFM Display Field";

        /// <summary>
        /// A property rather than a const field, with no ExcelColumn attribute, so no field scan
        /// over this class treats it as a column.
        /// </summary>
        public static string test { get; set; }
    }

}
