/*
 * Deep-copies an object graph by writing it to memory with BinaryFormatter and reading it back, so
 * every type in the graph must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelviTix.Modeler.Core.Utilities
{
    internal class GeneralUtils
    {
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                // Rewinds the stream so reading starts at the serialized data.
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }
    }
}
