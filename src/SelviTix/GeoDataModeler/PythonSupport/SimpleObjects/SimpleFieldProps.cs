/*
 * Field definition kept as plain values (name, type as text, length, alias, nullability, domain
 * and default), alongside SimpleAnnoClassProps in the Python support objects.
 */
using System;

namespace SelviTix.GeoDataModeler.PythonSupport.SimpleObjects
{
    public class SimpleFieldProps
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public string Alias { get; set; }
        public bool AllowNulls { get; set; }
        public string Domain { get; set; }
        public string DefaultValue { get; set; }
    }
}
