/*
 * Maps a schema class to a spreadsheet sheet by reading attributes through reflection on the
 * runtime type. The sheet name comes from an ExcelSheet attribute on the class. Columns come from
 * public const string fields that carry ExcelColumn. ShowColumn and GetColumns apply the same
 * export-type filter, so a column that GetColumns lists for an export type is also reported as
 * shown. GetColumns also turns Bool, Value and Range validation attributes into an SSColumnInfo
 * for each column. Nothing is cached, so every call scans the type again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelviTix.Modeler.Core.Framework.Attributes;
using static SelviTix.Modeler.Core.Framework.Attributes.ExcelColumn;

namespace SelviTix.Modeler.Core.SSSchema
{
    public class SSBaseSchema
    {
        /// <summary>
        /// Reads attributes of the runtime type with inheritance on, so a derived schema gets its
        /// own ExcelSheet or one declared on a base class, and the first match wins.
        /// </summary>
        public string SheetName
        {
            get
            {
                foreach (var customAttribute in GetType().GetCustomAttributes(true))
                {
                    if (customAttribute is ExcelSheet)
                    {
                        return ((ExcelSheet)customAttribute).Name;
                    }
                }
                // An empty string is returned when no ExcelSheet attribute is found, rather than
                // null.
                return "";
            }
        }

        /// <summary>
        /// Matches on a constant's value (the header text), not on the field's name, so a caller
        /// passes the text that appears in the sheet.
        /// </summary>
        public bool ShowColumn(ExportType exportType, string columnName)
        {
            // Const fields are static, so Static is required. FlattenHierarchy also brings in
            // public constants declared on base classes.
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Static
                                            | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var fieldInfo in fields)
            {
                var customAttributes = fieldInfo.GetCustomAttributes(true);

                var excelColumnInfo = customAttributes.FirstOrDefault(w => w is ExcelColumn) as ExcelColumn;
                if (excelColumnInfo != null)
                {
                    // Only const fields count, so a static readonly field marked ExcelColumn is
                    // skipped.
                    if (fieldInfo.IsLiteral)
                    {

                        // ExportType.Baseline, the default, means the column appears in every export; any other
                        // value limits it to exactly that export type.
                        if (excelColumnInfo.ExportTypeOptions != ExportType.Baseline && excelColumnInfo.ExportTypeOptions != exportType)
                        {
                            continue;
                        }
                        // Returns on the first constant whose value matches. If no remaining field
                        // matches, the result is false.
                        if ((string)fieldInfo.GetValue(this) == columnName) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the list in the order reflection returns the fields, which .NET does not
        /// guarantee to be declaration order.
        /// </summary>
        public IEnumerable<SSColumnInfo> GetColumns(ExportType exportType)
        {
            var collection = new List<SSColumnInfo>();
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Static
                                            | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var fieldInfo in fields)
            {
                var customAttributes = fieldInfo.GetCustomAttributes(true);

                var excelColumnInfo = customAttributes.FirstOrDefault(w => w is ExcelColumn) as ExcelColumn;
                if (excelColumnInfo != null)
                {
                    if (fieldInfo.IsLiteral)
                    {

                        if (excelColumnInfo.ExportTypeOptions != ExportType.Baseline && excelColumnInfo.ExportTypeOptions != exportType)
                        {
                            continue;
                        }
                        var column = new SSColumnInfo();
                        // The header text is the constant's value, such as "Table", not the field
                        // name TABLENAME.
                        column.Name = (string)fieldInfo.GetRawConstantValue();

                        // The checks run in order Bool, then Value, then Range, so each column
                        // gets at most one validation type. A field with both BoolValidation and
                        // RangeValidation becomes Boolean, and its ranges are dropped.
                        bool boolValidation = customAttributes.FirstOrDefault(w => w is BoolValidation) != null;
                        bool valueValidation = customAttributes.FirstOrDefault(w => w is ValueValidation) != null;
                        bool rangeValidation = customAttributes.Count(w => w is RangeValidation) > 0;

                        if (boolValidation)
                        {
                            column.ValidationType = SSColumnInfo.SSValidationType.Boolean;
                        }
                        else if (valueValidation)
                        {
                            column.ValidationType = SSColumnInfo.SSValidationType.Values;
                            var valueAttribute = customAttributes.First(w => w is ValueValidation) as ValueValidation;
                            column.ValidValues = valueAttribute.Values;
                        }
                        else if (rangeValidation)
                        {
                            column.ValidationType = SSColumnInfo.SSValidationType.Range;
                            var ranges = new List<SSRangeProperties>();
                            // Each RangeValidation attribute on the field adds one sheet and field
                            // pair to the list.
                            foreach (RangeValidation rangeValidationAttr in customAttributes.Where(w => w is RangeValidation).Cast<RangeValidation>())
                            {
                                ranges.Add(new SSRangeProperties
                                {
                                    RangeSheet = rangeValidationAttr.SheetName,
                                    RangeField = rangeValidationAttr.ColumnName
                                });
                            }
                            column.RangeProperties = ranges;
                        }
                        collection.Add(column);
                    }
                }
            }
            return collection.AsEnumerable<SSColumnInfo>();
        }
    }
}
