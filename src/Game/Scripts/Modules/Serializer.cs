/*
 * Converts objects to and from Base64 strings with one shared static BinaryFormatter.
 * DeserializeObject installs VersionDeserializationBinder, which resolves each recorded type name
 * against the executing assembly first and then against its recorded assembly. It throws
 * SerializationException for any type IsAllowed rejects.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace IdleEngine.Modules
{
	public class Serializer
	{
		public static BinaryFormatter BinaryFormatter = new BinaryFormatter();

		public static string SerializeObject(object obj)
		{
			var stream = new MemoryStream();
			BinaryFormatter.Serialize(stream, obj);
			BinaryFormatter.Binder = new VersionDeserializationBinder();
			return Convert.ToBase64String(stream.ToArray());
		}

		public static object DeserializeObject(string obj)
		{
			var stream = new MemoryStream(Convert.FromBase64String(obj));
			BinaryFormatter.Binder = new VersionDeserializationBinder();
			return BinaryFormatter.Deserialize(stream);
		}
	}

	public sealed class VersionDeserializationBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// With both names empty it returns null, leaving the type to the formatter.
			if (!string.IsNullOrEmpty(assemblyName) || !string.IsNullOrEmpty(typeName))
			{
				Type typeToDeserialize = null;
				// Trying the executing assembly first lets a type recorded under another assembly
				// name bind to this assembly's type of the same name.
				typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, Assembly.GetExecutingAssembly().FullName)) ?? Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
				if (typeToDeserialize == null || !IsAllowed(typeToDeserialize))
				{
					throw new SerializationException("Type not allowed in saved data: " + typeName);
				}
				return typeToDeserialize;
			}
			return null;
		}

		// The game's own types, primitives and strings, and the generic collections and arrays of these
		static bool IsAllowed(Type type)
		{
			// Arrays are judged by their element type.
			if (type.HasElementType)
			{
				return IsAllowed(type.GetElementType());
			}
			// Generic arguments are checked recursively: List<int> passes, while
			// Dictionary<string, object> fails because object is neither primitive, string, from
			// this assembly, nor in System.Collections.Generic.
			if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsAllowed))
			{
				return false;
			}
			return type.Assembly == Assembly.GetExecutingAssembly() || type.IsPrimitive || type == typeof(string) || type.Namespace == "System.Collections.Generic";
		}
	}
}
