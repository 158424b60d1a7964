namespace Lib.NetExtension.Serialization
{
   /// <summary>
   /// Controls how type is serialized
   /// </summary>
   public enum StoreTypeFormat
   {
      /// <summary>
      /// FullName omits the assembly, so resolving it depends on which assemblies are searched.
      /// </summary>
      FullName,
      AssemblyQualifiedName
   }
}
