/*
 * Turns a DisplayAttribute into IPropertyDisplayParameters and fills in defaults for anything the
 * attribute leaves unset: empty category and description, field generated, and short.MaxValue as
 * the order.
 */
using System.ComponentModel.DataAnnotations;

namespace Lib.NetExtension.Misc.MetaData;

public static class DisplayAttributeExtensions
{
    private sealed class PropertyParameters : IPropertyDisplayParameters
    {
        public string Name { get; init; }
        public string Prompt { get; init; }
        public short Order { get; init; } = short.MaxValue;
        public bool AutoGenerateField { get; set; } = true;
        public string Description { get; init; } = string.Empty;
        public string CategoryName { get; init; } = string.Empty;
    }

    public static IPropertyDisplayParameters GetPropertyDisplayParameters(this DisplayAttribute displayAttribute)
    {
        // GetOrder is null when no order was given. An int outside the short range is clamped
        // rather than wrapped, so 40000 becomes 32767 and -40000 becomes -32768.
        var order = displayAttribute.GetOrder();
        short? orderShort = null;

        if (order.HasValue)
        {
            if (order.Value < short.MinValue)
            {
                orderShort = short.MinValue;
            }
            else if (order.Value > short.MaxValue)
            {
                orderShort = short.MaxValue;
            }
            else
            {
                orderShort = (short)order.Value;
            }
        }

        // When no order is set, the value falls to short.MaxValue, so such properties sort after
        // every ordered one.
        return new PropertyParameters
        {
            Name = displayAttribute.GetName(),
            CategoryName = displayAttribute.GetGroupName() ?? string.Empty,
            Order = orderShort ?? short.MaxValue,
            Prompt = displayAttribute.GetPrompt(),
            Description = displayAttribute.GetDescription() ?? string.Empty,
            AutoGenerateField = displayAttribute.GetAutoGenerateField() ?? true
        };
    }
}
