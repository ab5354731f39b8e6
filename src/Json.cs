/*
 * Reads a file and deserializes it into T with the data-contract JSON serializer, then closes the
 * stream.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace FolderLock
{
    internal static class Json
    {
        public static T Read<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
