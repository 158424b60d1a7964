/*
 * Names the serializer type for a class, struct or property; two instances are equal, and hash
 * alike, when they name the same type.
 */
using System;

namespace Lib.NetExtension.Serialization
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct|AttributeTargets.Property)]
	public class ObjectSerializerAttribute : Attribute
	{
		public ObjectSerializerAttribute(Type type)
    {
      ArgumentValidation.NotNull(type,nameof(type));
      Type = type;
    }

		public Type Type { get; }

		public override bool Equals(object obj)
		{
			if (!(obj is ObjectSerializerAttribute a)) return false;
			return a.Type == Type;
		}

		public override int GetHashCode() => Type.GetHashCode();
	}
}
