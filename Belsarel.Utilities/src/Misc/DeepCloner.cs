using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Belsarel.Utilities.Misc
{
    public static class DeepCloner
    {
        /// <summary>
        /// Performs a deep copy of the given source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Clone<T>(T source)
        {
            // Checks the static type T, not the runtime type of source, and runs before the null
            // check. A null source still throws for a non-serializable T, and so does any source
            // typed as an interface.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            // Every object reachable from source must be serializable too, or Serialize throws.
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
