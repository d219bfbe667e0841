/*
 * Converts between values and display names using a dictionary that each subclass fills in its
 * constructor. BaseMapping holds one name per value. BaseMapping1toM holds several names per
 * value: the first is the display name, and all of them are accepted when parsing.
 */
using ESRI.ArcGIS.Geodatabase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Mappings
{
    internal abstract class BaseMapping<T>
    {
        protected Dictionary<T, string> _dictionary = new Dictionary<T, string>();



        public string ValueToString(T value)
        {
            if (_dictionary.ContainsKey(value))
            {
                return _dictionary[value];
            }
            throw new Exception("Unknown Value");

        }

        public T StringToValue(string value)
        {

            // Matches case-insensitively through ToUpper. With no match, FirstOrDefault yields a
            // default pair whose Value is null, which the next line turns into an exception.
            var pair = _dictionary.Where(w => w.Value.ToUpper() == value.ToUpper()).FirstOrDefault();

            if (pair.Value != null) return pair.Key;
            throw new Exception("Unknown Value");

        }
    }

    internal abstract class BaseMapping1toM<T> 
    {
        protected Dictionary<T, string[]> _dictionary = new Dictionary<T, string[]>();



        public string ValueToString(T value)
        {
            if (_dictionary.ContainsKey(value))
            {
                return _dictionary[value].First();
            }
            throw new Exception("Unknown Value");

        }

        public T StringToValue(string value)
        {

            // Any alias in a value's array matches, ignoring case. The first entry whose array
            // contains the text wins.
            var pair = _dictionary.Where(w => w.Value.Contains(value, StringComparer.OrdinalIgnoreCase)).FirstOrDefault();

            if (pair.Value != null) return pair.Key;
            throw new Exception("Unknown Value");

        }
    }
}
