/*
 * Attribute naming a sheet and a column. The sheet name is read from a schema type rather than
 * taken as text.
 */
using SelviTix.Modeler.Core.SSSchema;
using System;

namespace SelviTix.Modeler.Core.Framework.Attributes
{
    class RangeValidation : Attribute
    {
        public string SheetName { get; set; }
        public string ColumnName { get; set; }	

        public RangeValidation(Type sheet, string columnName)
        {
            // Creates an instance of the given type through its parameterless constructor only to
            // read its SheetName.
            SSBaseSchema sheetObject = Activator.CreateInstance(sheet) as SSBaseSchema;
            SheetName = sheetObject.SheetName;
            ColumnName = columnName;
        }
    }
}
