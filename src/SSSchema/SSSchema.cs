/*
 * Describes the layout of a schema workbook. Each class with an ExcelSheet attribute names one
 * sheet, and each string constant with an ExcelColumn attribute names a header column on that
 * sheet. Validation attributes attach rules to columns: RangeValidation points a column at a
 * column of another sheet class, ValueValidation lists the allowed values, and BoolValidation
 * marks yes/no cells. Most sheet classes derive from SSAbstract and so share its change-tracking
 * columns. The two program sheets also turn a spreadsheet row into a typed row object through a
 * static ReadRow that returns null for incomplete or unparsable rows.
 */
using SelviTix.Modeler.Core.Framework.Attributes;
using NPOI.SS.UserModel;
using System;

namespace SelviTix.Modeler.Core.SSSchema
{
    /// <summary>
    /// One row per field. The Table column is range-checked against the Name column of SSTables,
    /// and Type must be one of the listed geodatabase field types.
    /// </summary>
    [ExcelSheet("Fields")]
    public class SSFields : SSAbstract
    {
        /// <summary>
        /// This column passes ExportType.FullReport to ExcelColumn, while the rest of this sheet
        /// uses the parameterless form. It also has no validation, unlike the feature dataset
        /// columns of SSAnnos and SSRelClasses, which are range-checked against SSFeatureDatasets.
        /// </summary>
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        /// <summary>
        /// The target column is given as the literal "Name" rather than a constant, so it must
        /// match the header text declared on SSTables.
        /// </summary>
        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string TABLENAME = "Table";

        [ExcelColumn]
        public const string FIELDNAME = "Field Name";

        [ExcelColumn]
        public const string ALIAS = "Alias";

        /// <summary>
        /// The allowed values are one comma-separated string. SSDomains.FIELDTYPE allows only
        /// Double, Long Integer, Float, Short Integer and Text from this list.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("Blob,Date,Double,Geometry,Global ID,Guid,Long Integer,Object ID,Raster,Float,Short Integer,Text,XML")]
        public const string TYPE = "Type";

        [ExcelColumn]
        public const string LENGTH = "Length";

        [ExcelColumn]
        public const string PRECISIONSCALE = "Precision/Scale";

        [ExcelColumn]
        [BoolValidation]
        public const string ALLOWNULLS = "Allow Nulls";

        [ExcelColumn]
        [BoolValidation]
        public const string ISSUBTYPE = "Is Subtype";

        [ExcelColumn]
        public const string DOMAIN = "Domain";

        [ExcelColumn]
        public const string DEFAULTVALUE = "Default Value";
    }

    /// <summary>
    /// The Name column here is the target of the RangeValidation on the feature dataset columns of
    /// SSAnnos and SSRelClasses, and each dataset's spatial reference is checked against SSSRs.
    /// </summary>
    [ExcelSheet("Feature Datasets")]
    public class SSFeatureDatasets : SSAbstract
    {
        [ExcelColumn]
        public const string NAME = "Name";

        [ExcelColumn]
        [RangeValidation(typeof(SSSRs), "Name")]
        public const string SPATIALREFERENCE = "Spatial Reference";
    }

    #region SSDeltas

    /// <summary>
    /// Not a sheet: it has no ExcelSheet attribute, does not derive from SSAbstract, and holds only
    /// the Delta header text.
    /// </summary>
    public class SSDeltas
    {
        public const string DELTA = "Delta";
    }

    #endregion SSDeltas

    /// <summary>
    /// One row per annotation feature class. The row's feature dataset, linked feature class and
    /// spatial reference are each range-checked against the sheets that declare them.
    /// </summary>
    [ExcelSheet("Anno Feature Classes")]
    public class SSAnnos : SSAbstract
    {
        [ExcelColumn]
        [RangeValidation(typeof(SSFeatureDatasets), "Name")]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string NAME = "Name";

        [ExcelColumn]
        public const string ALIAS = "Alias";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string FEATURECLASS = "Feature Class";

        [ExcelColumn]
        [RangeValidation(typeof(SSSRs), "Name")]
        public const string SPATIALREFERENCE = "Spatial Reference";

        [ExcelColumn]
        public const string SYMBOLIDS = "Symbol IDs";

        [ExcelColumn]
        [BoolValidation]
        public const string REQUIRESYMBOLIDTOBESELECTED = "Require Symbol ID to be selected";

        [ExcelColumn]
        [BoolValidation]
        public const string CREATEWHENFEATURESADDED = "Create when features added";

        [ExcelColumn]
        [BoolValidation]
        public const string UPDATEWHENSHAPEISADDED = "Update when shape is added";

        [ExcelColumn]
        public const string REFERENCESCALE = "Reference Scale";

        [ExcelColumn]
        [BoolValidation]
        public const string VERSIONED = "Versioned";

        [ExcelColumn]
        public const string VERSIONEDVIEWNAME = "Versioned View Name";

        [ExcelColumn]
        [BoolValidation]
        public const string ARCHIVED = "Archived";

        [ExcelColumn]
        [BoolValidation]
        public const string ATTACHMENTS = "Attachments Enabled";

        [ExcelColumn]
        [BoolValidation]
        public const string ARCFMOBJECT = "ArcFM Object";

        [ExcelColumn]
        [BoolValidation]
        public const string EDITORTRACKING = "Editor Tracking";

        /// <summary>
        /// Unlike GLOBALIDFIELD below, this constant carries no ExcelColumn attribute, so it is not
        /// declared as a column of this sheet.
        /// </summary>
        public const string OLD_GLOBALID = "Global ID";

        [ExcelColumn]
        public const string GLOBALIDFIELD = "Global ID Field";
    }

    /// <summary>
    /// The Feature Class column of this sheet is checked against SSAnnos rather than SSTables, so
    /// each annotation class must belong to a row of the Anno Feature Classes sheet.
    /// </summary>
    [ExcelSheet("Anno Classes")]
    public class SSAnnoClasses : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        [RangeValidation(typeof(SSAnnos), "Name")]
        public const string FEATURECLASS = "Feature Class";
        /// <summary>
        /// This constant has no ExcelColumn attribute, so it is not a declared column of this
        /// sheet.
        /// </summary>
        public const string _OLD_FEATURECLASS = "Featureclass Name";

        [ExcelColumn]
        public const string CLASSNAME = "Class Name";

        [ExcelColumn]
        public const string INDEX = "Index";

        [ExcelColumn]
        public const string WHERECLAUSE = "Where Clause";

        [ExcelColumn]
        [BoolValidation]
        public const string CREATEUNPLACEDELEMENTS = "Create Unplaced Elements";

        [ExcelColumn]
        public const string SYMBOLID = "Symbol ID";

        [ExcelColumn]
        public const string EXPRESSION = "Expression";

        /// <summary>
        /// The label expression parser is limited to exactly two values, VBScript or Python.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("VBScript,Python")]
        public const string PARSER = "Parser";

        [ExcelColumn]
        public const string FONTNAME = "Font Name";

        [ExcelColumn]
        public const string FONTSIZE = "Font Size";

        [ExcelColumn]
        public const string FONTCOLOR = "Font Color";

        [ExcelColumn]
        public const string HALOSIZE = "Halo Size";

        [ExcelColumn]
        [BoolValidation]
        public const string MAPLEX = "Maplex";

        [ExcelColumn]
        [BoolValidation]
        public const string PLACEOVERLAPPING = "Place Overlapping";
    }

    /// <summary>
    /// None of the junction rule columns carry a validation attribute, so class and subtype names
    /// here are not range-checked against other sheets. MINE/MAXE and MINJ/MAXJ hold the minimum
    /// and maximum edge and junction counts.
    /// </summary>
    [ExcelSheet("GN Junction Rules")]
    public class SSJunctionRules : SSAbstract
    {
        [ExcelColumn]
        public const string GEOMETRICNETWORK = "Geometric Network";

        [ExcelColumn]
        public const string JUNCTIONFEATURECLASS = "Junction Feature Class";

        [ExcelColumn]
        public const string JUNCTIONSUBTYPE = "Junction Subtype";

        [ExcelColumn]
        public const string EDGEFEATURECLASS = "Edge Feature Class";

        [ExcelColumn]
        public const string EDGESUBTYPE = "Edge Subtype";

        [ExcelColumn]
        public const string MINE = "Minimum Edges";

        [ExcelColumn]
        public const string MAXE = "Maximum Edges";

        [ExcelColumn]
        public const string MINJ = "Minimum Junctions";

        [ExcelColumn]
        public const string MAXJ = "Maximum Junctions";

        [ExcelColumn]
        public const string DEFAULT = "Default";
    }

    /// <summary>
    /// As on the junction rule sheet, no edge rule column carries a validation attribute.
    /// </summary>
    [ExcelSheet("GN Edge Rules")]
    public class SSEdgeRules : SSAbstract
    {
        [ExcelColumn]
        public const string GEOMETRICNETWORK = "Geometric Network";

        [ExcelColumn]
        public const string FROMEDGEFEATURECLASS = "From Edge Feature Class";

        [ExcelColumn]
        public const string FROMEDGESUBTYPE = "From Edge Subtype";

        [ExcelColumn]
        public const string TOEDGEFEATURECLASS = "To Edge Feature Class";

        [ExcelColumn]
        public const string TOEDGESUBTYPE = "To Edge Subtype";

        [ExcelColumn]
        public const string JUNCTIONFEATURECLASS = "Junction Feature Class";

        [ExcelColumn]
        public const string JUNCTIONSUBTYPE = "Junction Subtype";

        [ExcelColumn]
        public const string DEFAULT = "Default";
    }

    /// <summary>
    /// The SORT_ constants are cell values, not columns, so they carry no ExcelColumn attribute.
    /// Because they are const, they can be used as an attribute argument in the Sort column's
    /// ValueValidation below.
    /// </summary>
    [ExcelSheet("Domains")]
    public class SSDomains : SSAbstract
    {
        public const string SORT_NONE = "None";
        public const string SORT_CODE_DESC = "Code Descending";
        public const string SORT_CODE_ASC = "Code Ascending";
        public const string SORT_DESCRIP_DESC = "Description Descending";
        public const string SORT_DESCRIP_ASC = "Description Ascending";

        [ExcelColumn]
        public const string DOMAINNAME = "Domain Name";

        [ExcelColumn]
        [ValueValidation("Double,Long Integer,Float,Short Integer,Text")]
        public const string FIELDTYPE = "Field Type";

        [ExcelColumn]
        public const string DOMAINDESCRIPTION = "Domain Description";

        /// <summary>
        /// Has no ExcelColumn attribute. The declared domain-kind column is TYPE below, whose
        /// header is just "Type".
        /// </summary>
        public const string _OLD_DOMAINTYPE = "Domain Type";

        [ExcelColumn]
        [ValueValidation("Coded Value,Range")]
        public const string TYPE = "Type";

        /// <summary>
        /// This uses the array form of ValueValidation built from the SORT_ constants, so changing
        /// one of those strings changes the allowed Sort values.
        /// </summary>
        [ExcelColumn]
        [ValueValidation(new string[] { SORT_NONE, SORT_CODE_ASC, SORT_CODE_DESC, SORT_DESCRIP_ASC, SORT_DESCRIP_DESC })]
        public const string SORTED = "Sort";

        [ExcelColumn]
        public const string MINVALUE = "Min Value";

        [ExcelColumn]
        public const string MAXVALUE = "Max Value";
    }

    /// <summary>
    /// Each row is one code/description pair of a domain. DOMAINNAME is validated through the
    /// SSDomains.DOMAINNAME constant, so the two headers stay in step.
    /// </summary>
    [ExcelSheet("Domain Values")]
    public class SSDomainValues : SSAbstract
    {
        [ExcelColumn]
        [RangeValidation(typeof(SSDomains), SSDomains.DOMAINNAME)]
        public const string DOMAINNAME = "Domain Name";

        [ExcelColumn]
        public const string CODE = "Code";

        [ExcelColumn]
        public const string DESCRIPTION = "Description";
    }

    /// <summary>
    /// Maps a table and field to a model name, one row per pair. None of these columns carry
    /// validation.
    /// </summary>
    [ExcelSheet("Field Model Names")]
    public class SSFieldModelNames : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string FIELDNAME = "Field Name";

        [ExcelColumn]
        public const string MODELNAME = "Model Name";
    }

    /// <summary>
    /// Derives from SSBaseSchema directly, so it declares no columns and does not get the
    /// SSAbstract change-tracking columns.
    /// </summary>
    [ExcelSheet("Errors")]
    public class SSErrors : SSBaseSchema
    { }

    /// <summary>
    /// Extends the table program row with the field the program is attached to.
    /// </summary>
    public class SSFieldProgramRow : SSTableProgramRow
    {
        public string FieldName { get; set; }
    }

    [ExcelSheet("Field Programs")]
    public class SSFieldPrograms : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string SUBTYPECODE = "Subtype Code";

        /// <summary>
        /// The header text is "FieldName" with no space, unlike "Field Name" on SSFields and
        /// SSFieldModelNames. ReadRow looks the cell up by this exact text.
        /// </summary>
        [ExcelColumn]
        public const string FIELDNAME = "FieldName";

        [ExcelColumn]
        public const string PROGRAMTYPE = "Program Type";

        [ExcelColumn]
        public const string PROGRAMNAME = "Program Name";

        /// <summary>
        /// Hides the base ReadRow with new, so it is picked only when called through
        /// SSFieldPrograms. It reads five cells by header (Feature Dataset is not read) and returns
        /// null if any of them is empty or the subtype code does not parse.
        /// </summary>
        public static new SSFieldProgramRow ReadRow(IRow row)
        {
            try
            {
                var tableName = Utils.GetCellValue(row, TABLENAME, false);
                var fieldName = Utils.GetCellValue(row, FIELDNAME, false);
                var subtypeCode = Utils.GetCellValue(row, SUBTYPECODE, false);
                var programType = Utils.GetCellValue(row, PROGRAMTYPE, false);
                var programName = Utils.GetCellValue(row, PROGRAMNAME, false);

                // A row needs a subtype code, table, field name, program type and program name.
                if (!string.IsNullOrEmpty(subtypeCode) && !string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(fieldName) && !string.IsNullOrEmpty(programType) && !string.IsNullOrEmpty(programName))
                {
                    // A subtype of Default is stored as -1. For example, "Default" becomes -1 and
                    // "3" becomes 3, while "abc" makes int.Parse throw; the catch below turns that
                    // into null.
                    if (subtypeCode == "Default" || subtypeCode == "") subtypeCode = "-1";
                    // Only a row that passed every check reaches this point, so all string
                    // properties are non-empty.
                    return new SSFieldProgramRow()
                    {
                        TableName = tableName,
                        FieldName = fieldName,
                        SubtypeCode = int.Parse(subtypeCode),
                        ProgramName = programName,
                        ProgramType = programType,
                    };
                }
                else return null;
            }
            catch (Exception) { return null; }
        }
    }

    #region SSAbstractRow

    /// <summary>
    /// An empty base type shared by the parsed row classes.
    /// </summary>
    public class SSAbstractRow
    { }

    #endregion SSAbstractRow

    #region SSTableProgramRow (+SSTablePrograms)

    /// <summary>
    /// Holds one parsed Table Programs row. SubtypeCode is -1 when the sheet said Default.
    /// </summary>
    public class SSTableProgramRow : SSAbstractRow
    {
        public string TableName { get; set; }
        /// <summary>
        /// This is -1 for a Default subtype. Otherwise it is the integer parsed from the Subtype
        /// Code cell.
        /// </summary>
        public int SubtypeCode { get; set; }
        public string ProgramType { get; set; }
        public string ProgramName { get; set; }
    }

    /// <summary>
    /// Same layout as SSFieldPrograms but without a field column, so a program applies to a table
    /// and subtype as a whole.
    /// </summary>
    [ExcelSheet("Table Programs")]
    public class SSTablePrograms : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string SUBTYPECODE = "Subtype Code";

        [ExcelColumn]
        public const string PROGRAMTYPE = "Program Type";

        [ExcelColumn]
        public const string PROGRAMNAME = "Program Name";

        /// <summary>
        /// Works like SSFieldPrograms.ReadRow with four required cells instead of five. Any
        /// exception, including one from reading a cell, yields null, the same result as a row with
        /// a missing value, so callers cannot tell the two apart.
        /// </summary>
        public static new SSTableProgramRow ReadRow(IRow row)
        {
            try
            {
                var tableName = Utils.GetCellValue(row, TABLENAME, false);
                var subtypeCode = Utils.GetCellValue(row, SUBTYPECODE, false);
                var programType = Utils.GetCellValue(row, PROGRAMTYPE, false);
                var programName = Utils.GetCellValue(row, PROGRAMNAME, false);

                // All four values must be non-empty. A blank subtype code returns null rather than
                // being treated as Default.
                if (!string.IsNullOrEmpty(subtypeCode) && !string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(programType) && !string.IsNullOrEmpty(programName))
                {
                    // Maps the literal Default to -1 before int.Parse. For example, "Default"
                    // becomes -1, "12" becomes 12, and "1.5" throws and ends in null.
                    if (subtypeCode == "Default" || subtypeCode == "") subtypeCode = "-1";
                    return new SSTableProgramRow()
                    {
                        TableName = tableName,
                        SubtypeCode = int.Parse(subtypeCode),
                        ProgramName = programName,
                        ProgramType = programType,
                    };
                }
                else return null;
            }
            catch (Exception) { return null; }
        }
    }

    #endregion SSTableProgramRow (+SSTablePrograms)

    /// <summary>
    /// One row per table subtype, with the table range-checked against SSTables.
    /// </summary>
    [ExcelSheet("Subtypes")]
    public class SSTableSubtypes : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string SUBTYPECODE = "Subtype Code";

        [ExcelColumn]
        public const string DESCRIPTION = "Description";
    }

    /// <summary>
    /// Per-subtype field settings. The table is range-checked against SSTables and the domain
    /// against SSDomains.DOMAINNAME. The Visible through Clear On Create columns are all yes/no
    /// cells.
    /// </summary>
    [ExcelSheet("Field Subtypes")]
    public class SSFieldSubtypes : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string SUBTYPE = "Subtype";

        [ExcelColumn]
        public const string FIELD = "Field";

        /// <summary>
        /// The target column is given by the SSDomains.DOMAINNAME constant, so this check follows
        /// any change to that header.
        /// </summary>
        [ExcelColumn]
        [RangeValidation(typeof(SSDomains), SSDomains.DOMAINNAME)]
        public const string DOMAIN = "Domain";

        [ExcelColumn]
        public const string DEFAULTVALUE = "Default Value";

        [ExcelColumn]
        public const string INDEX = "Index";

        [ExcelColumn]
        [BoolValidation]
        public const string VISIBLE = "Visible";

        [ExcelColumn]
        [BoolValidation]
        public const string EDITABLE = "Editable";

        [ExcelColumn]
        [BoolValidation]
        public const string ALLOWNULLS = "Allow Nulls";

        [ExcelColumn]
        [BoolValidation]
        public const string ALLOWMASSUPDATE = "Allow Mass Update";

        [ExcelColumn]
        [BoolValidation]
        public const string CLEARONCREATE = "Clear On Create";
    }

    /// <summary>
    /// Unlike SSTableSubtypes and SSFieldSubtypes, the table column here has no RangeValidation.
    /// </summary>
    [ExcelSheet("Table Model Names")]
    public class SSModelNames : SSAbstract
    {
        [ExcelColumn(ExcelColumn.ExportType.FullReport)]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string TABLENAME = "Table Name";

        [ExcelColumn]
        public const string MODELNAME = "Model Name";
    }

    /// <summary>
    /// One row per relationship class. Both the origin and destination tables are checked against
    /// SSTables, and the feature dataset is checked against SSFeatureDatasets.
    /// </summary>
    [ExcelSheet("Relationships")]
    public class SSRelClasses : SSAbstract
    {
        [ExcelColumn]
        [RangeValidation(typeof(SSFeatureDatasets), "Name")]
        public const string FEATUREDATASET = "Feature Dataset";

        [ExcelColumn]
        public const string NAME = "Name";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string ORIGINTABLE = "Origin Table";

        [ExcelColumn]
        [RangeValidation(typeof(SSTables), "Name")]
        public const string DESTINATIONTABLE = "Destination Table";

        /// <summary>
        /// The relationship type values are uppercase, SIMPLE or COMPOSITE, unlike the mixed-case
        /// value lists elsewhere in this file.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("SIMPLE,COMPOSITE")]
        public const string RELATIONSHIPTYPE = "Relationship Type";

        [ExcelColumn]
        public const string FORWARDPATHLABEL = "Forward Path Label";

        [ExcelColumn]
        public const string BACKWARDPATHLABEL = "Backward Path Label";

        [ExcelColumn]
        [ValueValidation("None,Forward,Backward,Both")]
        public const string MESSAGEDIRECTION = "Message Direction";

        /// <summary>
        /// Allowed cardinalities are 1-1, 1-M and M-M.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("1-1,1-M,M-M")]
        public const string CARDINALITY = "Cardinality";

        [ExcelColumn]
        [BoolValidation]
        public const string ATTRIBUTED = "Attributed";

        [ExcelColumn]
        public const string ORIGINPRIMARYKEY = "Origin Primary Key";

        [ExcelColumn]
        public const string ORIGINFOREIGNKEY = "Origin Foreign Key";

        [ExcelColumn]
        public const string DESTINATIONPRIMARYKEY = "Destination Primary Key";

        [ExcelColumn]
        public const string DESTINATIONFOREIGNKEY = "Destination Foreign Key";
    }

    /// <summary>
    /// Derives from SSBaseSchema and declares no columns of its own.
    /// </summary>
    [ExcelSheet("Info")]
    public class SSInfo : SSBaseSchema
    { }

    /// <summary>
    /// Derives from SSBaseSchema, so it lacks the SSAbstract columns. It lists a sheet name with
    /// its delta count.
    /// </summary>
    [ExcelSheet("Summary")]
    public class SSSummary : SSBaseSchema
    {
        [ExcelColumn]
        public const string SHEET = "Sheet";

        [ExcelColumn]
        public const string DELTACOUNT = "Delta Count";
    }

    /// <summary>
    /// The Name column is the target of the RangeValidation on SSFeatureDatasets and SSAnnos
    /// spatial references.
    /// </summary>
    [ExcelSheet("Spatial References")]
    public class SSSRs : SSAbstract
    {
        [ExcelColumn]
        public const string NAME = "Name";

        [ExcelColumn]
        public const string INFORMATION = "Information";
    }

    /// <summary>
    /// Adds an Old Name column on top of the SSAbstract columns but has no ExcelSheet attribute of
    /// its own. No class in this file derives from it.
    /// </summary>
    public class SSRenameable : SSAbstract
    {
        [ExcelColumn]
        public const string OLD_NAME = "Old Name";
    }

    /// <summary>
    /// The base of most sheet classes. Its constants are reachable through every derived class, for
    /// example SSFields.MARKED_FOR_DELETE.
    /// </summary>
    public class SSAbstract : SSBaseSchema
    {
        /// <summary>
        /// The only allowed value is Y.
        /// </summary>
        [ExcelColumn]
        [ValueValidation("Y")]
        public const string MARKED_FOR_DELETE = "Marked for Delete";

        /// <summary>
        /// Has no ExcelColumn attribute, so it is not a declared column.
        /// </summary>
        public const string OLD_CHANGETYPE = "Change Type";

        [ExcelColumn]
        public const string VERSIONCHANGED = "Version Changed";

        [ExcelColumn]
        public const string REASONFORCHANGE = "Reason for Change";

        /// <summary>
        /// Has no ExcelColumn attribute. The declared column for this purpose is REASONFORCHANGE
        /// above.
        /// </summary>
        public const string _OLD_REASONFORCHANGE = "Source of Change";

        /// <summary>
        /// Has no ExcelColumn attribute. The declared column for this purpose is VERSIONCHANGED
        /// above.
        /// </summary>
        public const string _OLD_VERSIONCHANGED = "Data Model Revision Number";

        [ExcelColumn]
        public const string LONGDESCRIPTION = "Long Description";

        /// <summary>
        /// Has no ExcelColumn attribute. Its text "Description" is the same as the declared
        /// DESCRIPTION columns of SSDomainValues and SSTableSubtypes.
        /// </summary>
        public const string _OLD_DESCRIPTION = "Description";
    }
}
