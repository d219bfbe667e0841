/*
 * Lets key-value pairs be added with two arguments, including in collection initializers.
 */
using System.Collections.Generic;

namespace SelviTix.Modeler.Core.HTML
{
    public class KeyValueList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            this.Add(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
