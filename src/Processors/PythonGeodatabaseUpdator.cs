/*
 * Turns schema changes into a Python script instead of applying them to a geodatabase directly.
 * WritePythonFile writes a header into the shared _outputPython buffer and then calls the
 * inherited ProcessChanges, which invokes the overridden hooks below. Each hook that has a body
 * appends one or two lines calling a function of the gdb module, so the script's lines follow the
 * order in which the hooks are called. Hooks with empty bodies add nothing, and
 * ChangeFeatureDataset, DeleteDomain and IsGDBTable return true without checking anything. The
 * finished buffer is written to the given file in one step.
 */
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;
using NPOI.POIFS.Properties;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SelviTix.Modeler.Core.Processors
{
    public class PythonGeodatabaseUpdator : BaseGeodatabaseUpdator
    {
        
        /// <summary>
        /// Every hook appends to this single buffer, and nothing clears it. Calling WritePythonFile
        /// twice on the same instance therefore writes the header and all change lines a second
        /// time, after the first run's lines.
        /// </summary>
        PythonStringBuilder _outputPython = new PythonStringBuilder();
        public PythonGeodatabaseUpdator(DBRep db, GDMProject project, GDMEnvironment environment, ILogger log) : base(db, project, environment, log)
        {
            
            
        }

        private PythonStringBuilder outputManualThings = new PythonStringBuilder();
        /// <summary>
        /// The header lines must be appended before ProcessChanges runs, so that the gdb.workspace
        /// call comes before any operation in the script. File.WriteAllText replaces any existing
        /// file at outputPythonFile.
        /// </summary>
        public void WritePythonFile(string outputPythonFile)
        {
           
            _outputPython.AppendLine("# -*- coding: utf-8 -*-");
            _outputPython.AppendLine("import sys");
            _outputPython.AppendLine("from lhgis.modeler import gdb");
            _outputPython.AppendBlankLine();
            // The connection path goes through Escape and then Quote before it is embedded as the
            // only argument of gdb.workspace.
            _outputPython.AppendLine(("gdb.workspace(" + _project.DatabaseConnectionPath.Escape().Quote() + ")"));
            _outputPython.AppendBlankLine();
            // An empty array is passed to ProcessChanges. Every line the hooks emit lands between
            // this header and the file write.
            ProcessChanges(new string[0]);
            System.IO.File.WriteAllText(outputPythonFile, _outputPython.ToString());
            
        }

        protected override void AddCodedValueDomain(DomainRep domain)
        {
            // Builds a Python list literal of [value, description] pairs and skips values marked
            // IsDeletedAnyWay. For live values v1/d1 and v2/d2 the result is [q(v1),q(d1)] and
            // [q(v2),q(d2)] joined by a comma inside outer brackets, where q is Escape then Quote.
            // If every value is deleted, the result is "[]".
            var values = "[" + string.Join(",",domain.Values.Where(w => !w.IsDeletedAnyWay).Select(w => "[" + w.Value.Escape().Quote() + "," + w.Description.Escape().Quote() + "]").ToArray()) + "]";

            // Name, type and description are only quoted, not escaped, unlike the values. The
            // trailing "#" plus ChangeSource becomes a Python comment on the emitted line.
            _outputPython.AppendLine("gdb.addDomainWithValues(" + domain.Name.Quote() + "," + domain.Type.Quote() +"," + domain.Description.Quote() + "," + values + ") #" + domain.ChangeSource);
        }

        protected override void AddDomainValue(string domainName, DomainValueRep domainValue)
        {
            _outputPython.AppendLine("gdb.addDomainValue(" + domainName.Quote() + "," + domainValue.Value.Escape().Quote() + "," + domainValue.Description.Escape().Quote() + ") #" + domainValue.ChangeSource);
        }

        protected override void AddField(string tableName, FieldRep props)
        {
            // The domain comes from the SubtypeProperties entry whose SubtypeCode is -1, so that
            // entry must exist: without it FirstOrDefault yields null and reading Domain throws. A
            // C# bool formats as True or False, which matches Python's literals.
            _outputPython.AppendLine(string.Format("gdb.addField({0},{1},{2},{3},{4},{5},{6}) #{7}", tableName.Quote(), props.Name.Quote(), props.Alias.Quote(), props.Type.Quote(), props.Length, props.AllowNulls, props.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1).Domain.Quote(), props.ChangeSource));
        }

        protected override void AddGlobalIDField(string tableName, string globalidFieldName)
        {
            _outputPython.AppendLine("gdb.addGlobalIDfield(" + tableName.Quote()  + ")");
        }

        protected override void AddRangeDomain(string domainName, string domainType, double minValue, double maxValue, string domainDesc)
        {
            // Argument order here is name, description, type, min, max. The numbers are formatted
            // with the invariant culture, so a decimal point is written whatever the machine's.
            _outputPython.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "gdb.addRangeDomain({0},{1},{2},{3},{4})", domainName.Quote(), domainDesc.Quote(), domainType.Quote(), minValue, maxValue));
        }

        protected override void AddSubtype(string tableName, int subtypeCode, string description)
        {
            // The subtype code is written as a bare integer, and the description is quoted.
            _outputPython.AppendLine(string.Format("gdb.addSubtype({0},{1},{2})", tableName.Quote(), subtypeCode, description.Quote()));
        }

        protected override void ChangeCreationProperties(string tableName, bool createFeatures, bool requireSymbol, bool updateShape)
        {
        }

        protected override void ChangeDefaultValue(string tableName, string fieldName, string defaultValue)
        {
            _outputPython.AppendLine("gdb.addDefaultToField(" + tableName.Quote() + "," + fieldName.Quote() + "," + defaultValue.Quote() + ")");
        }

        protected override void ChangeDomain(string tableName, string fieldName, string domainName)
        {
            _outputPython.AppendLine("gdb.addDomainToField(" + tableName.Quote() + "," + fieldName.Quote() + "," + domainName.Quote() + ")");
        }

        protected override void ChangeDomainDescription(string domainName, string description)
        {
        }

        /// <summary>
        /// Reports true to the caller without writing any line for the feature dataset move.
        /// </summary>
        protected override bool ChangeFeatureDataset(string tableName, string oldFDS, string newFDS)
        {
            return true;
        }

        protected override void ChangeFieldAlias(string tableName, string fieldName, string newAlias)
        {
            _outputPython.AppendLine("gdb.changeFieldAlias(" + tableName.Quote() + "," + fieldName.Quote() + "," + newAlias.Quote()  + ")");
        }

        protected override void ChangeRangeDomain(string domainName, double minValue, double maxValue, string domainDesc)
        {
            // Only the name, min and max reach the script; domainDesc is not written. Invariant
            // culture keeps a value such as 0.5 from being written as 0,5.
            _outputPython.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "gdb.setRangeDomainValue({0},{1},{2})", domainName.Quote(), minValue, maxValue));
        }

        protected override void ChangeSubtypeDefaultValue(string tableName, string fieldName, IEnumerable<int> subtypes, string defaultValue)
        {
            // ShowString's output is wrapped in brackets, so the subtype codes reach Python as a
            // list literal.
            _outputPython.AppendLine("gdb.addDefaultToField(" + tableName.Quote() + ", " + fieldName.Quote() + ", " + defaultValue.Quote() + ", [" + subtypes.ShowString() + "])");
        }

        protected override void ChangeSubtypeDescription(string tableName, int subtypeCode, string description)
        {
        }

        protected override void ChangeSubtypeDomainDefault(string tableName, string fieldName, IEnumerable<int> subtypes, string domainName, string defaultVal, bool domainChange, bool defaultChange)
        {
            // The two flags are independent. When both are set, the domain line is written before
            // the default line; when neither is set, nothing is written.
            if (domainChange) _outputPython.AppendLine("gdb.addDomainToField(" + tableName.Quote() + ", " + fieldName.Quote() + ", " + domainName.Quote() + ", [" + subtypes.ShowString() + "])");
            if (defaultChange) _outputPython.AppendLine("gdb.addDefaultToField(" + tableName.Quote() + ", " + fieldName.Quote() + ", " + defaultVal.Quote() + ", [" + subtypes.ShowString() + "])");
        }

        protected override void ChangeTableAlias(string tableName, string alias)
        {
            _outputPython.AppendLine("gdb.changeTableAlias(" + tableName.Quote() + "," + alias.Quote() + ")");
        }

        protected override void CreateAnnotationClass(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
        }

        protected override void CreateAnnotationFC(AnnoRep annoRep, ref bool locked)
        {

            // Each annotation class and each field is rendered by its own ToPyObj, and the results
            // are joined into Python list literals.
            var classProps = "[" + string.Join(",", annoRep.Classes.Select(w => w.ToPyObj()).ToArray()) + "]";
            var propList = "[" + string.Join(",", annoRep.Fields.Select(w => w.ToPyObj()).ToArray()) + "]";

            _outputPython.AppendBlankLine();
            // The ninth argument is a fixed True. The booleans go through PyBool, and the
            // reference scale is formatted with the invariant culture. The field list comes before
            // the class list, even though the class list is built first.
            _outputPython.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "gdb.createAnnotationFeatureClass({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, True, {8}, {9}, {10})",
                annoRep.FeatureDataset.Quote(), annoRep.Name.Quote(), annoRep.Alias.Quote(), annoRep.SpatialReference.Escape().Quote(), 
                annoRep.ReferenceScale.Value, annoRep.CreateWhenFeaturesAdded.PyBool(), annoRep.UpdateWhenShapeModified.PyBool(),
                annoRep.RequireSymbolToBeSelected.PyBool(), annoRep.GlobalIDField.Value.Quote(), propList, classProps));

        }

        protected override void CreateEditorTrackingField(string tableName, EditorTrackingField props)
        {
        }

        protected override void CreateFeatureDataset(FeatureDatasetRep fds)
        {
            // A feature dataset with no spatial reference name gets an empty string as its WKT
            // argument.
            var wkt = "";
            if (!string.IsNullOrEmpty(fds.SpatialReference.Value))
            {
                // The spatial reference is matched by exact name. If no entry matches, spref is
                // null and the next line throws.
                var spref = _db.SpatialReferences.FirstOrDefault(w => w.Name == fds.SpatialReference.Value);
                
                wkt = spref.SRInfo.Value;
            }
            _outputPython.AppendLine("gdb.addFDS(" + fds.Name.Quote() + ", " + wkt.Escape().Quote() + ")");
            
        }

        /// <summary>
        /// Looks up the destination table and the origin foreign key field, comparing both names
        /// case-insensitively through ToUpper. Returns true only when the field exists and
        /// GetFieldType maps its type to GUID. For example, a foreign key "parentid" of a GUID type
        /// in table "VALVES" gives true. If the destination table is not found, destTable is null
        /// and reading AllFields throws.
        /// </summary>
        private bool IsFunkyRelationshipClass(RelationshipClassRep relClassRep)
        {
            var destTable = _db.AllTablesAndAnnos.FirstOrDefault(w => w.Name.ToUpper() == relClassRep.DestinationTable.Value.ToUpper());
            var originKeyField = destTable.AllFields.FirstOrDefault(w => w.Name.ToUpper() == relClassRep.OriginForeignKey.Value.ToUpper());
            if (originKeyField != null && GetFieldType(originKeyField.Type.Value) == esriFieldType.esriFieldTypeGUID) return true;
            else
                return false;
        }

        protected override void CreateRelationshipClass(RelationshipClassRep relClassRep)
        {
            // Both branches pass the same thirteen arguments in the same order; only the function
            // name differs, chosen by whether the origin foreign key is a GUID field.
            if (IsFunkyRelationshipClass(relClassRep))
            {
                _outputPython.AppendLine("gdb.addRelationshipClassExt(" + relClassRep.OriginTable.Quote() + "," + relClassRep.DestinationTable.Quote() + "," + relClassRep.FeatureDataset.Quote() + "," +
                    relClassRep.Name.Quote() + "," + relClassRep.RelationshipType.Quote() + "," + relClassRep.ForwardPathLabel.Quote() + "," + relClassRep.BackwardPathLabel.Quote() + "," +
                    relClassRep.MessageDirection.Quote() + "," + relClassRep.Cardinality.Quote() + "," + relClassRep.OriginPrimaryKey.Quote() + "," + relClassRep.OriginForeignKey.Quote() + "," + 
                    relClassRep.DestinationPrimaryKey.Quote() + "," + relClassRep.DestinationForeignKey.Quote() + ")");
            } else
            _outputPython.AppendLine("gdb.addRelationshipClass(" + relClassRep.OriginTable.Quote() + "," + relClassRep.DestinationTable.Quote() + "," + relClassRep.FeatureDataset.Quote() + "," +
                relClassRep.Name.Quote() + "," + relClassRep.RelationshipType.Quote() + "," + relClassRep.ForwardPathLabel.Quote() + "," + relClassRep.BackwardPathLabel.Quote() + "," +
                relClassRep.MessageDirection.Quote() + "," + relClassRep.Cardinality.Quote() + "," + relClassRep.OriginPrimaryKey.Quote() + "," + relClassRep.OriginForeignKey.Quote() + "," + 
                relClassRep.DestinationPrimaryKey.Quote() + "," + relClassRep.DestinationForeignKey.Quote() + ")");
        }

        protected override void CreateTable(TableRep tableRep)
        {
            // Each live field becomes [name, type, length, alias, default-subtype domain]. The
            // length is written unquoted as a number, and fields marked IsDeletedAnyWay are left
            // out.
            var fieldSql = "[" + string.Join(",", tableRep.Fields.Where(w => !w.IsDeletedAnyWay).Select(w => "[" + w.Name.Quote() + "," +w.Type.Value.Quote() + "," + w.Length.Value + "," + w.Alias.Value.Quote() + ","
                                            + w.DefaultSubtype.Domain.Value.Quote() + "]").ToArray()) + "]";


            _outputPython.AppendBlankLine();
            // A geometry type of "None" or "N/A" is replaced with an empty string before quoting,
            // so non-spatial tables get an empty geometry argument.
            _outputPython.AppendLine("gdb.addTableWithFields(" + tableRep.Name.Quote() + "," + tableRep.FeatureDataset.Quote() + "," + 
                (tableRep.GeometryType.Value == "None" || tableRep.GeometryType.Value == "N/A" ? "" : tableRep.GeometryType.Value).Quote() + "," + fieldSql + ")");
            // The alias is set by a separate call after creation, because addTableWithFields is
            // not given it.
            _outputPython.AppendLine("gdb.changeTableAlias(" + tableRep.Name.Quote() + "," + tableRep.Alias.Quote() + ")");

        }

        protected override bool DeleteDomain(string domainName)
        {
            _outputPython.AppendLine("gdb.deleteDomain(" + domainName.Quote() + ")");
            // Always reports success, since the deletion happens only when the script runs.
            return true;
        }

        protected override void DeleteDomainValue(string domainName, string code)
        {
            _outputPython.AppendLine("gdb.deleteDomainValue(" + domainName.Quote() + ", " + code.Quote() + ")");
        }

        protected override void DeleteField(string tableName, string fieldName)
        {
            _outputPython.AppendLine("gdb.deleteField(" + tableName.Quote() + ", " + fieldName.Quote()  + ")");
        }

        protected override void DeleteRelationshipClass(string name)
        {
            _outputPython.AppendLine("gdb.deleteRelationshipClass(" + name.Quote() + ")");
        }

        protected override void DeleteSubtype(string tableName, int subtypeCode)
        {
            // A single subtype code is passed even though the function name is plural.
            _outputPython.AppendLine(string.Format("gdb.deleteSubtypes({0}, {1})", tableName.Quote(), subtypeCode));
        }

        protected override void EnableEditorTracking(string tableName,GDMSettings settings)
        {
        }

        protected override void GetSchemaLock(string tableName, ref bool alreadyLocked)
        {
            
        }

        protected override bool IsGDBTable(TableRep table)
        {
            // Every table is treated as a geodatabase table, with no check.
            return true;
        }

        protected override void RecreateField(string tableName, string fieldName, FieldRep newProps)
        {
           
        }

        protected override void ReleaseSchemaLock(string tableName, ref bool alreadyLocked)
        {
           
        }

        protected override void RemoveDomainReferences(string domainName)
        {
            
        }

        protected override void SetSubtypeFieldName(string tableName, string fieldName)
        {
            _outputPython.AppendLine("gdb.setSubtypeField(" + tableName.Quote() + "," + fieldName.Quote() + ")");
        }

        protected override void SortDomain(string domainName, string sortType)
        {
            
        }

        protected override void UpdateExpressionProps(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
           
        }

        protected override void UpdateFont(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
            

        }
        protected override void UpdateHalo(AnnoRep annoRep, AnnoClassRep annoClassRep)
        {
           
        }

        protected override void SetDefaultSubtype(TableRep tableRep, int subtype)
        {
            // Only the table's name is used from tableRep, and the subtype is written as an
            // integer.
            _outputPython.AppendLine(string.Format("gdb.setDefaultSubtype({0},{1})", tableRep.Name.Quote(), subtype));
        }
    }
}
