using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public static class SerializationUtils
{
    public static byte[] ToBinary(object o)
    {
        // Null serializes to an empty array. FromBinary is not given the matching reverse, and
        // callers check for an empty array themselves.
        if (o == null)
        {
            return new byte[0];
        }

        var bf = new BinaryFormatter();
        using (var ms = new MemoryStream())
        {
            bf.Serialize(ms, o);
            return ms.ToArray();
        }
    }

    public static T FromBinary<T>(byte[] bytes)
    {
        return (T)FromBinary(bytes);
    }

    public static object FromBinary(byte[] bytes)
    {
        var bf = new BinaryFormatter();
        bf.Binder = new RestrictedBinder();
        using (var ms = new MemoryStream())
        {
            // Write the bytes to the stream.
            ms.Write(bytes, 0, bytes.Length);
            // Seek back to the start so we deserialize it from the beginning.
            ms.Seek(0, SeekOrigin.Begin);

            return bf.Deserialize(ms);
        }
    }

    /// <summary>
    /// Only allows the game's own types and primitive types (and arrays of them) to be deserialized.
    /// </summary>
    private sealed class RestrictedBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Types from this game's assembly are accepted by name alone. Any other type must
            // resolve through Type.GetType and, after unwrapping arrays of any rank, be primitive
            // or string, or deserialization throws.
            Type type = typeof(SerializationUtils).Assembly.GetType(typeName);
            if (type == null)
            {
                // Type.GetType returns null for unknown names. That leaves elementType null, so
                // the name is rejected.
                type = Type.GetType(typeName);
                Type elementType = type;
                while (elementType != null && elementType.IsArray)
                {
                    elementType = elementType.GetElementType();
                }

                if (elementType == null || !(elementType.IsPrimitive || elementType == typeof(string)))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
            }

            return type;
        }
    }
}
