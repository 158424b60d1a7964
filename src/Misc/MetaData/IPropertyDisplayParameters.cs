/*
 * Display settings for one property: order, name, description, prompt, category and whether a
 * field is generated.
 */
namespace Lib.NetExtension.Misc.MetaData
{
    public interface IPropertyDisplayParameters
    {
        short Order { get; }
        string Name { get; }
        string Description { get; }
        string Prompt { get; }
        string CategoryName { get; }
        bool AutoGenerateField { get; }
    }
}
