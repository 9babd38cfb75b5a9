using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Prirarel.Cloud.Core
{
    public static class SerializationExtensions
    {
        /// <summary>
        /// Converts a object instance to a byte array
        /// </summary>
        /// <param name="obj">Object instance</param>
        /// <returns>Byte array contents</returns>
        public static byte[] Serialize(this object obj)
        {
            using (var buffer = new MemoryStream())
            {
                new BinaryFormatter().Serialize(buffer, obj);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Deserializes a byte array back into object type T
        /// </summary>
        /// <typeparam name="T">Type to convert back to</typeparam>
        /// <param name="content">Byte array content</param>
        /// <returns>Instance of type T</returns>
        public static T Deserialize<T>(this byte[] content)
        {
            using (var buffer = new MemoryStream(content))
            {
                return (T)new BinaryFormatter().Deserialize(buffer);
            }
        }
    }
}
