/*
 * Tests the enum helpers. GetDescription reads DescriptionAttribute and GetDisplayName reads
 * DisplayAttribute's Name, each falling back to the member name, and EnumDecorator wraps a value
 * together with its display text and ordering.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Lib.NetExtension.Extensions;
using Lib.NetExtension.Misc;

namespace Lib.NetExtension.Tests;

public class EnumTests
{
    public enum Color
    {
        [Description("Bright red")] Red,
        [Display(Name = "Leaf green")] Green,
        Blue,
    }

    public enum Mood
    {
        [Description("Calm")] Calm,
    }

    [Fact]
    public void DescriptionsAndDisplayNamesComeFromTheAttributesElseTheName()
    {
        Assert.Equal("Bright red", Color.Red.GetDescription());
        Assert.Equal("Blue", Color.Blue.GetDescription());
        Assert.Equal("Leaf green", Color.Green.GetDisplayName());
        Assert.Equal("Red", Color.Red.GetDisplayName());
        // 42 is no declared member, so there is no attribute to find and null comes back.
        Assert.Null(((Color)42).GetCustomAttribute<DescriptionAttribute>());

        Assert.Equal("Calm", Mood.Calm.GetDescription());
        // The override stays in force after the call; it is made on Mood, which only this test
        // reads, so Color keeps its declared texts.
        Mood.Calm.OverrideDescriptionAttribute("Serene");
        Assert.Equal("Serene", Mood.Calm.GetDescription());
    }

    [Fact]
    public void SwitchPicksTheMatchingCaseOrThrows()
    {
        KeyValuePair<Color, int>[] cases = [new(Color.Red, 1), new(Color.Blue, 2)];
        Assert.Equal(2, Color.Blue.Switch(cases));
        // Green has no case, so Switch throws instead of returning a default.
        Assert.Throws<InvalidOperationException>(() => Color.Green.Switch(cases));
    }

    [Fact]
    public void EnumDecoratorShowsTheDisplayNameAndOrdersWithNullsFirst()
    {
        EnumDecorator<Color> red = Color.Red;
        // ToString shows the description "Bright red", not the member name.
        Assert.Equal((Color.Red, "Bright red"), (red.Value, red.ToString()));
        Assert.Equal("Leaf green", new EnumDecorator(Color.Green).DisplayName);
        Assert.Equal(new EnumDecorator(Color.Red), red);
        // The display text takes part in equality: the same value with other text is not equal.
        Assert.NotEqual(new EnumDecorator(Color.Red, "Other"), red);

        var blue = new EnumDecorator(Color.Blue);
        var empty = new EnumDecorator(null);
        Assert.True(red < blue);
        Assert.True(blue >= red);
        Assert.True(null < red);
        Assert.False(red <= null);
        Assert.Equal(0, empty.CompareTo(null));
        Assert.Equal(0, empty.CompareTo((EnumDecorator)null));
        // An empty decorator sorts before any value and compares equal to another empty or null
        // one.
        Assert.Equal(-1, empty.CompareTo(red));
        Assert.Equal(1, red.CompareTo((object)null));
        Assert.True(red.CompareTo(Color.Blue) < 0);
        Assert.True(blue.CompareTo(1) > 0);
        // An unrelated argument type compares as 0 instead of throwing, unlike the Meters
        // decorator.
        Assert.Equal(0, blue.CompareTo("text"));
    }
}
