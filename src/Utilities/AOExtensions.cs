/*
 * Adds a field lookup by name to tables, returning null when the table has no such field.
 */
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Utilities
{
    public static class AOExtensions
    {

        public static IField GetField(this ITable table, string fieldName)
        {
            var index = table.Fields.FindField( fieldName);
            // FindField reports a missing name with a negative index.
            if (index < 0) return null;
            return table.Fields.Field[index];
        }


    }
}
