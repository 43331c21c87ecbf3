/*
 * Publishes UpdateData snapshots to a named memory-mapped file of 10000 bytes, created or opened
 * once by the static constructor. Each Write serializes the struct with BinaryFormatter from
 * offset zero, overwriting the previous snapshot; a nested object's finalizer disposes the mapping
 * when it is collected.
 */
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Shared
{
    public static class SharedMemory
    {
        private static readonly Destructor Finalise = new Destructor();
        private static MemoryMappedFile mapFile;

        /// <summary>
        /// Static field initializers run before the static constructor body, so ShareName is
        /// already set when the mapping is opened.
        /// </summary>
        private static string ShareName = "dpsmmf";

        static SharedMemory()
        {
            mapFile = MemoryMappedFile.CreateOrOpen(ShareName, 10000);
        }

        public static void Write(ref UpdateData updateData)
        {
            using (var accessor = mapFile.CreateViewStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(accessor, updateData);
                accessor.Seek(0, SeekOrigin.Begin);
            }
        }

        private sealed class Destructor
        {
            ~Destructor()
            {
                mapFile.Dispose();
            }
        }
    }
}
