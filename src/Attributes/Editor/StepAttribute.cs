/*
 * Stores a small change amount, a large change amount and a decimals count for a property, with
 * decimals defaulting to 2. No value is range-checked.
 */
using System;

namespace Lib.NetExtension.Attributes.Editor
{
    [AttributeUsage(AttributeTargets.Property)]
    public class StepAttribute : Attribute
    {
        public double SmallChange { get; }
        public double LargeChange { get; }
        public int Decimals { get; }

        public StepAttribute(double smallChange, double largeChange, int decimals=2)
        {
            SmallChange = smallChange;
            LargeChange = largeChange;
            Decimals = decimals;
        }
    }
}
