/*
 * Builds a workbook of likely design problems in a geodatabase schema. It reads the in-memory
 * representation (DBRep) of tables, fields, subtypes, domains and annotation classes. Process
 * creates the workbook, then runs each check in a fixed order. Each check gathers SpreadsheetRow
 * entries marked Warning or Error and writes exactly one sheet through
 * SpreadsheetUtils.WriteSheet; the workbook is saved after all sheets are written. Only the
 * annotation-expression check uses the live database connection and a scratch in-memory workspace.
 * The ArcFM property sheet is added only when the environment supports ArcFM.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Utilities;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SelviTix.Modeler.Core.Processors.Core
{
    /// <summary>
    /// Holds no state of its own beyond the inherited name and description, so each Process call
    /// builds a fresh workbook from the DBRep it is given.
    /// </summary>
    internal class AnomalyReport : BaseOutputProcessor
    {
        /// <summary>
        /// Fills the inherited display fields; nothing else is set up here.
        /// </summary>
        public AnomalyReport()
        {
            _description = @"Report of the potential anomalies in your database";
            _name = @"Anomaly Report";
        }

        /// <summary>
        /// The processor runs without ArcFM; the one ArcFM-specific check is switched on at run
        /// time by environment.SupportsArcFM instead.
        /// </summary>
        public override bool RequiresArcFM => false;

        /// <summary>
        /// Writes one workbook and reports it as the single output file. An exception thrown by any
        /// check except the two annotation-expression handlers propagates out of here, so the
        /// workbook is not saved in that case.
        /// </summary>
        public override OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // The name is built from the project name, so a project called "Gas" gives "Anomaly
            // Report Gas.xls" inside project.OutputFolder.
            string fileName = "Anomaly Report " + project.Name + ".xls";
            string fullPath = System.IO.Path.Combine(project.OutputFolder, fileName);

            IWorkbook workbook = SpreadsheetUtils.CreateSpreadsheet(fullPath);

            // The order of these calls sets the order in which the sheets are added to the
            // workbook.
            GenerateOrphanedDomainsSheet(workbook, dbRep, project, environment);
            GenerateFieldLengthDomainSheet(workbook, dbRep, project, environment);
            GenerateEmptyDomainsSheet(workbook, dbRep, project, environment);
            GenerateDomainDescriptionSheet(workbook, dbRep, project, environment);
            GenerateInconsistenAliasSheet(workbook, dbRep, project, environment);
            GenerateInconsistentTypesAndValuesSheet(workbook, dbRep, project, environment);
            GenerateInvalidDomainTypeSheet(workbook, dbRep, project, environment);
            GenerateMissingSpatialIndexesSheet(workbook, dbRep, project, environment);
            GenerateInvalidAnnoExpressionSheet(workbook, dbRep, project, environment);
            GenerateInvalidAnnoFieldsSheet(workbook, dbRep, project, environment);

            // Without ArcFM support the workbook simply has no "ArcFM Property Errors" sheet.
            if (environment.SupportsArcFM)
            {
                GenerateArcFMInvalidFieldPropsSheet(workbook, dbRep, project, environment);
            }

            // Saving comes last, after every sheet has been added, because the workbook is only
            // held in memory until this point.
            SpreadsheetUtils.SaveWorkbook(workbook, fullPath);

            // Success is returned whenever execution gets here; per-annotation failures are only
            // logged, not reflected in the result.
            OutputProcessorResult oResult = new OutputProcessorResult();
            oResult.Result = ProcessorResult.Success;
            oResult.OutputFiles = new List<OutputFile>(new OutputFile[] { new OutputFile() { Name = "Anomaly Report", Path = fullPath } });
            return oResult;
        }

        /// <summary>
        /// Flags feature classes and annotation feature classes that have no index built on exactly
        /// their geometry field.
        /// </summary>
        private void GenerateMissingSpatialIndexesSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            List<SpreadsheetRow> rows = new List<SpreadsheetRow>();

            // Plain tables are excluded by the "Feature Class" type filter, and Union drops any
            // duplicates using the default equality of BaseTableRep.
            foreach (var table in dbRep.Tables.Where(w => w.Type.Value == "Feature Class").Cast<BaseTableRep>().Union(dbRep.Annotations.Cast<BaseTableRep>()))
            {
                // The first field whose type is Geometry is used; when none is found, the name
                // "SHAPE" is assumed.
                FieldRep shapeField = table.AllFields.FirstOrDefault(w => w.Type.Value == "Geometry");
                string shapeFieldName = shapeField == null ? "SHAPE" : shapeField.Name;

                // The match is exact and case-sensitive on the index's Fields string, so an index
                // on "Shape" when the field is "SHAPE", or a multi-field index, counts as missing.
                if (!table.Indexes.Any(w => w.Fields == shapeFieldName))
                {
                    // The second column is always left blank.
                    rows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new object[] { table.Name, "" } });
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Missing Spatial Indexes", new string[] { "Table Name", "Extra Information" }, rows.AsEnumerable());
        }

        /// <summary>
        /// Lists domains that no subtype property of any field in any table or annotation refers
        /// to.
        /// </summary>
        private void GenerateOrphanedDomainsSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            // Despite its name, this list collects domain names; the Contains check keeps each
            // name only once.
            List<string> allSubtypeFields = new List<string>();

            foreach (BaseTableRep table in dbRep.AllTablesAndAnnos)
            {
                foreach (var field in table.AllFields)
                {
                    foreach (var subtype in field.SubtypeProperties)
                    {
                        if (!string.IsNullOrEmpty(subtype.Domain.Value))
                        {
                            if (!allSubtypeFields.Contains(subtype.Domain.Value))
                            {
                                allSubtypeFields.Add(subtype.Domain.Value);
                            }
                        }
                    }
                }
            }
            // Except compares names case-sensitively, so a domain "Material" that is referenced
            // only as "MATERIAL" is still reported as unused.
            var orphaned = dbRep.Domains.Select(w => w.Name).Except(allSubtypeFields);
            List<SpreadsheetRow> orphanedRows = new List<SpreadsheetRow>();
            foreach (var m in orphaned)
            {
                // One single-column Warning row is added for each unused domain.
                orphanedRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new object[] { m } });
            }

            SpreadsheetUtils.WriteSheet(workbook, "Unused Domains", new string[] { "Domain" }, orphanedRows.AsEnumerable());
        }

        /// <summary>
        /// Test-runs every annotation class expression against a real or blank feature of its
        /// annotation feature class, and records an Error row for each class whose label evaluation
        /// throws.
        /// </summary>
        private void GenerateInvalidAnnoExpressionSheet(IWorkbook workbook, DBRep dBRep, GDMProject project, GDMEnvironment environment)
        {
            // The outer catch covers failures in creating the scratch workspace or writing the
            // sheet; in those cases the sheet is left out and only a log entry is made.
            try
            {
                string[] columns = new string[] { "Annotation FC", "Annotation Class" };
                List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

                // The in-memory workspace is created once per run and serves only as scratch space
                // for the temporary feature classes built below.
                IWorkspaceFactory workspacefactory = new InMemoryWorkspaceFactoryClass();
                IWorkspaceName workspaceName = workspacefactory.Create(null, "AnnoExpressionWS", null, 0);
                ESRI.ArcGIS.esriSystem.IName name = (ESRI.ArcGIS.esriSystem.IName)workspaceName;
                IWorkspace memoryWorkspace = (IWorkspace)name.Open();

                foreach (AnnoRep anno in dBRep.Annotations)
                {
                    try
                    {
                        // An annotation with no feature class name has nothing to open, so it is
                        // skipped without a row.
                        if (string.IsNullOrEmpty(anno.FeatureClass.Value))
                        {
                            continue;
                        }

                        foreach (AnnoClassRep annoClass in anno.Classes)
                        {
                            IAnnotationExpressionEngine parser = null;
                            // The engine is picked by an exact, case-sensitive match on the parser
                            // name; any other value skips the class without reporting it.
                            if (annoClass.Parser.Value == "Python")
                                parser = new AnnotationPythonEngineClass();
                            else if (annoClass.Parser.Value == "JScript")
                                parser = new AnnotationJScriptEngineClass();
                            else if (annoClass.Parser.Value == "VBScript")
                                parser = new AnnotationVBScriptEngineClass();
                            else
                            {
                                continue;
                            }


                            IAnnotationExpressionParser annoParser = null;

                            // Simple expressions are set as a plain expression; anything else is
                            // loaded as code whose entry function is FindLabel.
                            if (BaseGeodatabaseUpdator.AnnoExpressionSimple(annoClass.Expression.Value))
                            {
                                annoParser = parser.SetExpression("", annoClass.Expression.Value);
                            }
                            else
                            {
                                annoParser = parser.SetCode(annoClass.Expression.Value, "FindLabel");
                            }

                            // The feature class is opened again for every annotation class,
                            // including classes of the same annotation.
                            IFeatureWorkspace fws = (IFeatureWorkspace)project.DatabaseConnection;
                            string fcName = anno.FeatureClass.Value;
                            // The owner prefix qualifies the name; for example, owner "GIS" and
                            // feature class "ElecAnno" give "GIS.ElecAnno".
                            if (!string.IsNullOrEmpty(project.Owner))
                            {
                                fcName = project.Owner + "." + fcName;
                            }

                            IFeatureClass fc = fws.OpenFeatureClass(fcName);

                            int count = fc.FeatureCount(null);
                            IFeature exFeature = null;
                            IFeatureClass tempFC = null;
                            if (count > 0)
                            {
                                // Only the first feature is needed, so the cursor is released
                                // right after one read while the feature itself is kept for the
                                // test.
                                IFeatureCursor cursor = fc.Search(null, true);
                                exFeature = cursor.NextFeature();
                                if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);
                            }
                            else
                            {
                                //If no features in the database, create a test one in the memory workspace to test the conversions
                                IFeatureWorkspace memoryFW = (IFeatureWorkspace)memoryWorkspace;
                                // The scratch class copies the real class's name, fields, feature
                                // type and shape field, so the expression sees the same
                                // attributes.
                                tempFC = memoryFW.CreateFeatureClass(((IDataset)fc).Name, fc.Fields, null, null, fc.FeatureType, fc.ShapeFieldName, "");

                                // CreateFeature returns a new feature with default attribute
                                // values, which is enough to exercise the expression.
                                exFeature = tempFC.CreateFeature();
                            }

                            try
                            {
                                // The label text is discarded; only whether FindLabel throws
                                // matters here.
                                string test = annoParser.FindLabel(exFeature);
                            }
                            catch (Exception)
                            {
                                // Any exception from evaluation becomes one Error row naming the
                                // annotation and its class.
                                srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { anno.Name, annoClass.Name } });
                            }

                            // The scratch class is removed after each test so that the next class
                            // of the same annotation can create one under the same name.
                            if (tempFC != null) ((IDataset)tempFC).Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as opening the feature class or compiling the
                        // expression, is logged, and the remaining classes of this annotation are
                        // skipped before moving to the next annotation.
                        environment.Logger.AddError($"Error checking annotation expressions for {anno.Name}", ex);
                    }
                }
                SpreadsheetUtils.WriteSheet(workbook, "Invalid Anno Expressions", columns, srRows.AsEnumerable());
            }
            catch (Exception ex)
            {
                environment.Logger.AddError("Error running annotation expression check", ex);
            }
        }

        /// <summary>
        /// Reports attribute names used in annotation expressions that do not match any non-deleted
        /// field of the annotation's feature class. This check uses the parsers only and does not
        /// touch the database.
        /// </summary>
        private void GenerateInvalidAnnoFieldsSheet(IWorkbook workbook, DBRep dBRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Annotation FC", "Annotation Class", "Field" };
            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            foreach (AnnoRep anno in dBRep.Annotations)
            {
                foreach (AnnoClassRep annoClass in anno.Classes)
                {
                    IAnnotationExpressionEngine parser = null;
                    if (annoClass.Parser.Value == "Python")
                        parser = new AnnotationPythonEngineClass();
                    else if (annoClass.Parser.Value == "JScript")
                        parser = new AnnotationJScriptEngineClass();
                    else if (annoClass.Parser.Value == "VBScript")
                        parser = new AnnotationVBScriptEngineClass();
                    else
                    {
                        continue;
                    }

                    // SetExpression is used here even for code-style expressions, so the attribute
                    // list comes from that parse alone.
                    var annoParser = parser.SetExpression("", annoClass.Expression.Value);

                    int errorLine = 0;
                    int errorColumn = 0;
                    string errorString = "";
                    annoParser.LastError(ref errorLine, ref errorColumn, ref errorString);

                    for (int p = 0; p < annoParser.AttributeCount; p++)
                    {
                        string fcName = anno.FeatureClass.Value; // Need the actual GDM name, not the gdbName
                        // The table is looked up case-insensitively in dbRep.Tables only; when no
                        // table matches, the attributes are not checked and no row is added.
                        TableRep table = dBRep.Tables.FirstOrDefault(w => w.Name.ToUpper() == fcName.ToUpper());

                        if (table != null)
                        {
                            // Fields marked deleted count as missing, so an expression that still
                            // refers to a deleted field is reported.
                            var field = table.AllFields.FirstOrDefault(w => w.Name.ToUpper() == annoParser.Attribute[p].ToUpper() && w.IsDeletedAnyWay == false);
                            if (field == null)
                            {
                                // One Error row is added for each unmatched attribute, giving the
                                // annotation, its class and the attribute name.
                                srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { anno.Name, annoClass.Name, annoParser.Attribute[p] } });
                            }
                        }
                    }
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Invalid Fields in Anno Expressions", columns, srRows.AsEnumerable());
        }
        /// <summary>
        /// Compares each text field's column length with the longest code of the domains on its
        /// subtypes. It covers table.Fields only, not AllFields, and skips annotations.
        /// </summary>
        private void GenerateFieldLengthDomainSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Table", "Field", "Column Length", "Domain Code Length" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            foreach (TableRep table in dbRep.Tables)
            {
                foreach (FieldRep field in table.Fields)
                {
                    if (field.Type.Value.ToUpper() == "TEXT")
                    {
                        // The value -1 means that no usable domain has been seen yet.
                        int maxDomain = -1;
                        foreach (FieldSubtypeRep subtype in field.SubtypeProperties)
                        {
                            if (!string.IsNullOrEmpty(subtype.Domain.Value))
                            {
                                // Get the domain length
                                int domainLength = GetMaxLength(dbRep, subtype.Domain.Value);
                                // GetMaxLength returns -1 for a domain that is unknown or deleted,
                                // so such domains have no effect on the result.
                                if (domainLength != -1)
                                {
                                    maxDomain = Math.Max(maxDomain, domainLength);
                                }
                            }
                        }

                        if (maxDomain != -1)
                        {
                            // Codes longer than the column give an Error, and a column more than
                            // 30 characters longer than its longest code gives a Warning. For
                            // example, length 8 with code 10 is an Error, length 50 with code 10
                            // (difference 40) is a Warning, and length 40 with code 10 (difference
                            // 30) adds no row.
                            if (maxDomain > field.Length.Value)
                            {
                                srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { table.Name, field.Name, field.Length, maxDomain } });
                            }
                            else if (field.Length.Value - maxDomain > 30)
                            {
                                srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new object[] { table.Name, field.Name, field.Length, maxDomain } });
                            }
                        }
                    }
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Domain Field Lengths", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Reports coded-value domains that have no values at all; range domains are never
        /// reported.
        /// </summary>
        private void GenerateEmptyDomainsSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Domain Name" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            foreach (DomainRep domain in dbRep.Domains)
            {
                if (domain.IsCodedValue.Value == true)
                {
                    // Count includes values marked deleted, so a domain whose values are all
                    // deleted is not listed here.
                    if (domain.Values.Count == 0)
                    {
                        srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new string[] { domain.Name } });
                    }
                }
            }
            SpreadsheetUtils.WriteSheet(workbook, "Emtpy Domains", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Finds coded-value domains in which two or more codes share the same description.
        /// </summary>
        private void GenerateDomainDescriptionSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Domain", "Description", "Codes" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            foreach (DomainRep domain in dbRep.Domains)
            {
                if (domain.IsCodedValue.Value == true)
                {
                    // Grouping is exact and case-sensitive, and deleted values are included. For
                    // example, codes "1" and "2" both described as "Steel" produce one row with
                    // "Steel" and "1,2".
                    IEnumerable<IGrouping<string, DomainValueRep>> allDescriptions = domain.Values.GroupBy(w => w.Description.Value).Where(w => w.Count() > 1);

                    foreach (var desRow in allDescriptions)
                    {
                        srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new object[] { domain.Name, desRow.Key, String.Join(",", desRow.Select(w => w.Value).ToArray()) } });
                    }
                }
            }
            SpreadsheetUtils.WriteSheet(workbook, "Domain Description Duplicates", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Groups every field of every table by exact field name and reports the names that carry
        /// more than one distinct alias.
        /// </summary>
        private void GenerateInconsistenAliasSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Field Name", "Aliases" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            // Each field is paired with its table, but only the field is used in this check;
            // annotations are not included.
            var tables = dbRep.Tables.SelectMany(w => w.Fields, (x, y) => new { Field = y, Table = x }).ToList();

            var fieldNames = tables.GroupBy(w => w.Field.Name);

            foreach (var fieldName in fieldNames)
            {
                var distAlias = fieldName.Select(w => w.Field.Alias.Value).Distinct();

                if (distAlias.Count() > 1)
                {
                    // For example, OWNER aliased "Owner" in one table and "Owned By" in another
                    // gives the row "OWNER" with "Owner, Owned By".
                    srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Warning, Values = new object[] { fieldName.First().Field.Name, String.Join(", ", distAlias.ToArray()) } });
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Inconsistent Field Aliases", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Reports each field and subtype pair whose assigned domain has a type string different
        /// from the field's type string.
        /// </summary>
        private void GenerateInvalidDomainTypeSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Table Name", "Subtype", "Field Name", "Domain", "Field Type", "Domain Type" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            var tables = dbRep.Tables.SelectMany(w => w.Fields, (x, y) => new { Field = y, Table = x }).ToList();

            foreach (var field in tables)
            {
                foreach (var subtype in field.Field.SubtypeProperties)
                {
                    if (!string.IsNullOrEmpty(subtype.Domain.Value))
                    {
                        // The domain is looked up by exact, case-sensitive name, unlike
                        // GetMaxLength; a name that matches no domain is skipped without a row.
                        var domain = dbRep.Domains.FirstOrDefault(w => w.Name == subtype.Domain.Value);
                        if (domain != null)
                        {
                            if (domain.Type.Value != field.Field.Type.Value)
                            {
                                srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { field.Table.Name, subtype.SubtypeCode, field.Field.Name, domain.Name, field.Field.Type.Value, domain.Type.Value } });
                            }
                        }
                    }
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Field Domain Type Mismatch", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Applies two ArcFM rules. Tables that are not ArcFM-enabled must have no programs on
        /// their subtypes or field subtypes. Invisible fields must be neither required nor open to
        /// mass update.
        /// </summary>
        private void GenerateArcFMInvalidFieldPropsSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Table Name", "Subtype", "Field Name", "Issue" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            foreach (var table in dbRep.Tables)
            {
                // non-ArcFM tables shouldn't have AUs
                if (!table.IsArcFM.Value)
                {
                    // The scan stops at the first program found: the inner break leaves the
                    // subtype loop, and the auFound check then leaves the field loop.
                    bool auFound = false;
                    foreach (var subtype in table.Subtypes)
                    {
                        if (subtype.Events.Programs.Count > 0)
                        {
                            auFound = true;
                            break;
                        }
                    }

                    foreach (var field in table.Fields)
                    {
                        foreach (var subtype in field.SubtypeProperties)
                        {
                            if (subtype.Events.Programs.Count > 0)
                            {
                                auFound = true;
                                break;
                            }
                        }

                        if (auFound)
                        {
                            break;
                        }
                    }
                    if (auFound)
                    {
                        // A table gets at most one row from this rule, with "N/A" in the subtype
                        // and field columns.
                        srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { table.Name, "N/A", "N/A", "Table is not ArcFM'd but has AUs or other programs assigned" } });
                    }
                }

                // This part runs for every table, whether or not it is ArcFM-enabled.
                foreach (var field in table.Fields)
                {
                    foreach (var subtype in field.SubtypeProperties)
                    {
                        if (!subtype.Visible.Value && !subtype.AllowNulls.Value)
                        {
                            srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { table.Name, subtype.SubtypeCode, field.Name, "Field is non-visible but required" } });
                        }

                        // AllowMassUpdate is nullable, and a null value is treated as not allowing
                        // mass update.
                        if (!subtype.Visible.Value && (subtype.AllowMassUpdate.Value.HasValue && (bool)subtype.AllowMassUpdate.Value))
                        {
                            srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { table.Name, subtype.SubtypeCode, field.Name, "Field is non-visible but allows mass update" } });
                        }
                    }
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "ArcFM Property Errors", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Groups fields by the pair of exact name and alias, then reports differences inside each
        /// group in type, text length, default value and default-subtype domain; one group can
        /// produce up to four rows.
        /// </summary>
        private void GenerateInconsistentTypesAndValuesSheet(IWorkbook workbook, DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            string[] columns = new string[] { "Field Name", "Issue" };

            List<SpreadsheetRow> srRows = new List<SpreadsheetRow>();

            var tables = dbRep.Tables.SelectMany(w => w.Fields, (x, y) => new { Field = y, Table = x }).ToList();

            // Fields sharing a name but differing in alias fall into separate groups and are not
            // compared with each other here.
            var fieldNames = tables.GroupBy(w => new { w.Field.Name, w.Field.Alias.Value });

            foreach (var fieldName in fieldNames)
            {
                var distTypes = fieldName.Select(w => w.Field.Type.Value).Distinct();

                if (distTypes.Count() > 1)
                {
                    srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { fieldName.First().Field.Name, "Field has same name/alias but inconsistent types: " + String.Join(", ", distTypes.ToArray()) } });
                }
                else if (distTypes.First().ToUpper() == "TEXT")
                {
                    if (fieldName.Select(w => w.Field.Length.Value).Distinct().Count() > 1)
                    {
                        srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { fieldName.First().Field.Name, "Field has same name/alias but lengths: " + String.Join(", ", fieldName.Select(w => w.Field.Length.Value.ToString()).Distinct().ToArray()) } });
                    }
                }

                // Distinct compares the default values themselves, and each distinct value is then
                // listed through ToString.
                var defaultValues = fieldName.Select(w => w.Field.DefaultSubtype.DefaultValue.Value).Distinct();
                if (defaultValues.Count() > 1)
                {
                    srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { fieldName.First().Field.Name, "Field has same name/alias but inconsistent default values: " + String.Join(", ", defaultValues.Select(w => w.ToString()).Distinct().ToArray()) } });
                }

                var domains = fieldName.Select(w => w.Field.DefaultSubtype.Domain.Value).Distinct();
                if (domains.Count() > 1)
                {
                    srRows.Add(new SpreadsheetRow() { RowType = SpreadsheetRowType.Error, Values = new object[] { fieldName.First().Field.Name, "Field has same name/alias but inconsistent domains: " + String.Join(", ", domains.Select(w => w.ToString()).Distinct().ToArray()) } });
                }
            }

            SpreadsheetUtils.WriteSheet(workbook, "Inconsistent Field Values", columns, srRows.AsEnumerable());
        }

        /// <summary>
        /// Returns the length of the longest non-empty, non-deleted code in the named domain, found
        /// by case-insensitive name, or -1 when the domain is missing or deleted. For example,
        /// codes "A", "BB" and "CCC" give 3, and a domain whose codes are all deleted gives 0,
        /// which callers treat as a valid length.
        /// </summary>
        private static int GetMaxLength(DBRep db, string domainName)
        {
            DomainRep domain = db.Domains.FirstOrDefault(w => w.Name.ToUpper() == domainName.ToUpper());

            if (domain != null && !domain.IsDeletedAnyWay)
            {
                int maxLen = 0;
                foreach (DomainValueRep value in domain.Values)
                {
                    if (!value.IsDeletedAnyWay && !string.IsNullOrEmpty(value.Value))
                    {
                        maxLen = Math.Max(maxLen, value.Value.Length);
                    }
                }
                return maxLen;
            }
            return -1;
        }

        /// <summary>
        /// These flags report baseline and spreadsheet comparison as supported and database
        /// comparison as not supported.
        /// </summary>
        public override bool SupportsBaseline => true;

        public override bool SupportsDBCompare => false;

        public override bool SupportsSSCompare => true;
    }
}
