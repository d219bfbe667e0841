/*
 * Turns values into Python source text: Escape and Quote build string literals, PyBool and
 * ShowString format flags and integer lists, and the ToPyObj overloads turn field and annotation
 * class representations into dict literals. Each ToPyObj copies the wanted values into a flat
 * property object. ToPyDict then reads that object's public properties by reflection, and
 * ToPyValue renders each value by its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelviTix.GeoDataModeler.PythonSupport.SimpleObjects;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Utilities
{
    /// <summary>
    /// Small helpers on sequences, and the Python literals the generated upgrade script is written
    /// with.
    /// </summary>
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Doubles each backslash, so a Windows path keeps its backslashes inside a Python string.
        /// </summary>
        public static string Escape(this string s)
        {
            // Null stays null, so a later Quote turns it into None; for example C:\data becomes
            // C:\\data.
            return s?.Replace("\\", "\\\\");
        }

        public static string Escape(this BaseValue<string> v)
        {
            return v.Value.Escape();
        }

        /// <summary>
        /// A Python string literal; null becomes None.
        /// </summary>
        public static string Quote(this string s)
        {
            if (s == null) return "None";
            // Only quotes, carriage returns and line feeds are escaped here, not backslashes, so
            // text with backslashes must go through Escape first, as ToPyValue does; for example
            // say "hi" becomes "say \"hi\"".
            return "\"" + s.Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        public static string Quote(this BaseValue<string> v)
        {
            return v.Value.Quote();
        }

        public static string PyBool(this BoolValue v)
        {
            return v.Value ? "True" : "False";
        }

        /// <summary>
        /// The values comma separated, e.g. "1, 2, 3".
        /// </summary>
        public static string ShowString(this IEnumerable<int> values)
        {
            // The invariant culture keeps the text independent of the current culture; an empty
            // sequence gives an empty string.
            return string.Join(", ", values.Select(w => w.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public static string ToPyObj(this FieldRep field)
        {
            // The field's domain and default value come from its SubtypeProperties entry with
            // SubtypeCode -1; First throws InvalidOperationException if the field has no such
            // entry.
            var defaults = field.SubtypeProperties.First(w => w.SubtypeCode == -1);
            return ToPyDict(new SimpleFieldProps
            {
                Name = field.Name,
                Type = field.Type.Value,
                Length = field.Length.Value,
                Alias = field.Alias.Value,
                AllowNulls = field.AllowNulls.Value,
                Domain = defaults.Domain.Value,
                DefaultValue = defaults.DefaultValue.Value
            });
        }

        public static string ToPyObj(this AnnoClassRep annoClass)
        {
            return ToPyDict(new SimpleAnnoClassProps
            {
                ClassName = annoClass.Name,
                Index = annoClass.AnnoClassID.Value,
                CreateUnplacedElements = annoClass.CreateUnplacedElements.Value,
                WhereClause = annoClass.WhereClause.Value,
                SymbolId = annoClass.SymbolID.Value,
                Expression = annoClass.Expression.Value,
                Parser = annoClass.Parser.Value,
                FontName = annoClass.FontName.Value,
                FontSize = annoClass.FontSize.Value,
                FontColor = annoClass.FontColor.Value,
                HaloSize = annoClass.HaloSize.Value,
                Maplex = annoClass.UsesMaplex.Value,
                PlaceOverlappingLabels = annoClass.PlaceOverlappingLabels.Value
            });
        }

        /// <summary>
        /// A Python dict of the object's public properties, e.g. {"Name": "A", "Length": 5}.
        /// </summary>
        private static string ToPyDict(object props)
        {
            // Each property name becomes a quoted key. The keys appear in the order
            // Type.GetProperties returns them, which .NET does not guarantee to be declaration
            // order.
            var items = props.GetType().GetProperties().Select(p => p.Name.Quote() + ": " + ToPyValue(p.GetValue(props, null)));
            return "{" + string.Join(", ", items.ToArray()) + "}";
        }

        private static string ToPyValue(object value)
        {
            // bool becomes True or False; int and double use the invariant culture, so 2.5 stays
            // 2.5 and never becomes 2,5.
            if (value is bool b) return b ? "True" : "False";
            if (value is int || value is double) return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Every other value is cast to string: a string is escaped, then quoted, while null or
            // a value of any other type gives null here, which Quote renders as None.
            return (value as string).Escape().Quote();
        }
    }
}
