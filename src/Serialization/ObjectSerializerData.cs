/*
 * Carries stored data either as plain text or as an XML node; each constructor sets one and leaves
 * the other null.
 */
using System.Xml;

namespace Lib.NetExtension.Serialization
{
  public class ObjectSerializerData
  {
    public string PlainText { get; }

    public XmlNode XmlNode { get; }

    public ObjectSerializerData(string plainText)
    {
      PlainText = plainText;
    }

    public ObjectSerializerData(XmlNode xmlNode)
    {
      XmlNode = xmlNode;
    }
  }
}
