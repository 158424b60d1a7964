/*
 * Holds two constant message strings saying that default constructors and property setters are for
 * serializers only.
 */
namespace Lib.NetExtension.Attributes.Code
{
   public static class CodeWarnings
   {
      public const string DefaultConstructorIsForSerializerOnly = "Do not use default constructor for explicit entity creation. Use parameterized constructor instead";
      public const string PropertySetterIsForSerializerOnly = "Do not use property setter explicitly. It is for serializer only";
   }
}
