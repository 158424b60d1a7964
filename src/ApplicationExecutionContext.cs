/*
 * Returns the folder holding the entry assembly's file, falling back to the current app domain's
 * base directory when GetEntryAssembly returns null.
 */
using System;
using System.IO;
using System.Reflection;

namespace Lib.NetExtension
{
  public static class ApplicationExecutionContext
  {
    public static string BinDirectory
    {
      get
      {
        var entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly!=null)
          return Path.GetDirectoryName(entryAssembly.Location);
        return AppDomain.CurrentDomain.BaseDirectory;
      }
    }
  }
}
