/*
 * Class attribute holding a read-only list of property names; a single string argument picks the
 * first constructor, giving a one-element array.
 */
using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization;

[AttributeUsage(AttributeTargets.Class), PublicAPI]
public class StorePropertiesAttribute : Attribute
{
    #region Properties
    public IReadOnlyList<string> Properties { get; }
    #endregion

    #region Constructors
    public StorePropertiesAttribute(string masterProperty)
    {
        Properties = new[] { masterProperty };
    }

    public StorePropertiesAttribute(params string[] properties)
    {
        Properties = properties;
    }
    #endregion
}
