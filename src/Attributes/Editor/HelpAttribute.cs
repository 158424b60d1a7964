/*
 * Attaches a help message string to a property; the constructor stores it without any check.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes.Editor
{
   [AttributeUsage(AttributeTargets.Property)]
   [PublicAPI]
   public class HelpAttribute :Attribute
   {
      public string HelpMessage { get; }

      public HelpAttribute(string helpMessage)
      {
         HelpMessage = helpMessage;
      }
   }
}
