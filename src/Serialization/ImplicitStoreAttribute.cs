/*
 * Marks a base class whose private members the default provider also collects.
 */
using System;

namespace Lib.NetExtension.Serialization
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ImplicitStoreAttribute : Attribute
  {
  }
}
