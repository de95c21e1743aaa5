/*
 * Turns objects into BinaryFormatter bytes and back, either in memory through BinarySerializer or
 * in a file through BinaryDiskObject. Every type in the object graph must be serializable for
 * BinaryFormatter. The reading side returns a plain object, which the caller casts to the type it
 * stored.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Belsarel.Utilities.Binary
{
    public class BinarySerializer
    {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static Byte[] objectToByteArray(Object obj)
            {
                // Null maps to null, and byteArrayToObject maps null or empty bytes back to null,
                // so a null value survives the round trip.
                if (obj == null)
                    return null;

                BinaryFormatter bf = new BinaryFormatter();
                MemoryStream ms = new MemoryStream();
                bf.Serialize(ms, obj);

                return ms.ToArray();
            }

            // Convert a byte array to an Object
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static Object byteArrayToObject(Byte[] arrBytes)
            {
                if (arrBytes == null || arrBytes.Length == 0)
                    return null;

                MemoryStream memStream = new MemoryStream();
                BinaryFormatter binForm = new BinaryFormatter();

                memStream.Write(arrBytes, 0, arrBytes.Length);
                // Write leaves the position at the end of the stream; without rewinding,
                // Deserialize would find no data and throw.
                memStream.Seek(0, SeekOrigin.Begin);
                Object obj = (Object)binForm.Deserialize(memStream);

                return obj;
            }

    }

    public static class BinaryDiskObject
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void save(String ffilename, object o)
        {
            // FileMode.Create replaces any existing file, so each save overwrites the previous
            // contents.
            using (Stream stream = File.Open(ffilename, FileMode.Create))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(stream, o);
                stream.Flush();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object load(String ffilename)
        {
            using (Stream stream = File.OpenRead(ffilename))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                object o = bFormatter.Deserialize(stream);
                return(o);
            }
        }
    }
}
