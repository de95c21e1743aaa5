/*
 * Writes an object into a registry value as the bytes BinarySerializer produces, under the Binary
 * value kind. It reads the object back by handing the stored bytes to the same serializer.
 */
using Microsoft.Win32;

namespace Belsarel.Utilities.Binary
{
    /// <summary>
    /// Stores objects as binary registry values.
    /// </summary>
    public static class BinaryRegistry
    {
        public static void setVal(RegistryKey key, string name, object o)
        {
            key.SetValue(name, BinarySerializer.objectToByteArray(o), RegistryValueKind.Binary);
        }

        public static object getVal(RegistryKey key, string name)
        {
            // A missing value, or one not stored as bytes, reaches the deserializer as null.
            return BinarySerializer.byteArrayToObject(key.GetValue(name) as byte[]);
        }
    }
}
