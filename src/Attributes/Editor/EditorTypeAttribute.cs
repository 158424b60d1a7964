/*
 * Picks an editor kind for a property, with an optional items source name. The one-argument
 * constructor leaves ItemsSource null, and ItemsSource is the only nullable member here.
 */
#nullable enable

using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes.Editor
{
    [AttributeUsage(AttributeTargets.Property)] [MeansImplicitUse, PublicAPI]
    public class EditorTypeAttribute : Attribute
    {
        public EditorType Type { get; }
        public string? ItemsSource { get; }

        public EditorTypeAttribute(EditorType type)
        {
            Type = type;
        }

        public EditorTypeAttribute(EditorType type, string itemsSource)
        {
            Type = type;
            ItemsSource = itemsSource;
        }
    }
}
