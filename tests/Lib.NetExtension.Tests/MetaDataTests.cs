/*
 * Checks how attributes on sample types become ordered display and grid metadata. Facts read them
 * through TypeDisplayData, PropertyDisplayInfo, GridRepresenter, ColumnWidthAttribute and
 * PropertyValueAccessor, then assert the order, defaults and errors that result. TypeDisplayData
 * caches one result per type. Published properties are sorted by a total order that puts category
 * order ahead of property order.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Lib.NetExtension.Attributes;
using Lib.NetExtension.Misc;
using Lib.NetExtension.Misc.MetaData;
using Lib.NetExtension.Representers.Grids;

namespace Lib.NetExtension.Tests;

public class TestTexts
{
    /// <summary>
    /// ResourceString and CategoryInfoRes look up this static property by name; its text equals
    /// Row.Note's GroupName.
    /// </summary>
    public static string Extra => "Extra text";
}

/// <summary>
/// Main gets category order 5 and the resource-named category gets 0, so Note sorts before every
/// Main property.
/// </summary>
[CategoryInfo("Main", 5)]
[CategoryInfoRes(typeof(TestTexts), nameof(TestTexts.Extra), 0)]
[DisplayName("A row")]
public class Row
{
    [Display(Name = "Id", GroupName = "Main", Order = 2)]
    public int Id { get; set; }

    [Display(Name = "Title", GroupName = "Main", Order = -1)]
    public string Title { get; set; }

    [Display(Name = "Note", GroupName = "Extra text", Order = 5)]
    public string Note { get; set; }

    /// <summary>
    /// AutoGenerateField false keeps Secret out of the published properties; Unpublished, which has
    /// no Display, is left out as well.
    /// </summary>
    [Display(Name = "Secret", GroupName = "Main", AutoGenerateField = false)]
    public string Secret { get; set; }

    public string Unpublished { get; set; }

    /// <summary>
    /// ReadOnly(true) makes this the one published property reporting IsReadonly, despite its
    /// setter.
    /// </summary>
    [Display(Name = "Fixed", GroupName = "Main"), ReadOnly(true)]
    public int Fixed { get; set; }
}

/// <summary>
/// A width on a type serves as the fallback for properties of that type, as WidthProbe.Cost shows.
/// </summary>
[ColumnWidth(2, ColumnWidthUnit.Star)]
public class Money;

public class GridRowBase
{
    /// <summary>
    /// The grid column for GridRow's hiding Size still gets this base width of 40.
    /// </summary>
    [ColumnWidth(40)]
    public int Size { get; set; }
}

/// <summary>
/// Skipped gets no column, even though it carries a Display attribute.
/// </summary>
[HiddenColumns("Skipped")]
public class GridRow : GridRowBase
{
    [Display(Name = "Name", Order = 1)]
    public string Name { get; set; }

    [Display(Name = "Skipped", Order = 2)]
    public string Skipped { get; set; }

    [Display(Name = "Quiet", Order = 3), VisibleByDefault(false)]
    public int Quiet { get; set; }

    [Display(Name = "Price", Order = 4), ColumnWidthInference(ColumnWidthInferenceMode.PropertyType)]
    public Money Price { get; set; }

    /// <summary>
    /// Order 0 puts this column first. Because the property hides the base one, the base
    /// PropertyInfo is rejected by PropertyValueAccessor for GridRow.
    /// </summary>
    [Display(Name = "Size", Order = 0)]
    public new int Size { get; set; }
}

public class WidthProbe
{
    public Money Cost { get; set; }

    /// <summary>
    /// string carries no ColumnWidth, so TryGet throws InvalidOperationException here instead of
    /// returning null as it does for Plain.
    /// </summary>
    [ColumnWidthInference(ColumnWidthInferenceMode.PropertyType)]
    public string Text { get; set; }

    public string Plain { get; set; }

    /// <summary>
    /// Getter-only, so its accessor reports no setter and SetValue throws.
    /// </summary>
    public int ReadOnly => 1;
}

public struct Spot
{
    public int X { get; set; }
}

public class MetaDataTests
{
    [Fact]
    public void TypeDisplayDataOrdersPropertiesByCategoryThenOrder()
    {
        // The repeated Get returns the same instance.
        var data = TypeDisplayData.Get(typeof(Row));
        Assert.Same(data, TypeDisplayData.Get(typeof(Row)));
        Assert.Equal("A row", data.DisplayName);
        var properties = data.PublishedProperties.ToList();
        // Note leads with category order 0. Inside Main, Title (-1) precedes Id (2), and Fixed's
        // unset Order counts as short.MaxValue.
        Assert.Equal(["Note", "Title", "Id", "Fixed"], properties.Select(x => x.PropertyName));
        Assert.Equal(properties, properties.OrderBy(x => x.TotalOrder));
        // The reported category orders are ranks 0 and 1, not the declared 0 and 5.
        Assert.Equal([0, 1, 1, 1], properties.Select(x => (int)x.CategoryOrder));

        var row = new Row();
        var id = properties[2];
        id.SetValue(row, 7);
        Assert.Equal((7, 7), (row.Id, (int)id.GetValue(row)));
        Assert.False(id.IsReadonly);
        Assert.True(properties[3].IsReadonly);
        Assert.NotNull(id.GetCustomAttribute<DisplayAttribute>());
    }

    [Fact]
    public void TotalOrderPutsTheCategoryFirstWithNegativeOrders()
    {
        var property = typeof(Row).GetProperty(nameof(Row.Title));
        // Builds a PropertyDisplayInfo from a chosen category and order so TotalOrder values can
        // be compared directly.
        int Total(short category, short order) =>
            new PropertyDisplayInfo(property, new DisplayAttribute { Order = order }.GetPropertyDisplayParameters(), category).TotalOrder;

        Assert.True(Total(0, -1) < Total(0, 0));
        Assert.True(Total(0, 0) < Total(1, -5));
        // Category dominates: the largest order in category 1 still sorts before the smallest in
        // category 2.
        Assert.True(Total(1, short.MaxValue) < Total(2, short.MinValue));
    }

    [Fact]
    public void DisplayParametersClampTheOrderAndDefaultTheRest()
    {
        // 100000 is outside the short range and is clamped to short.MaxValue. An unset Order gives
        // short.MaxValue too, and the category name defaults to empty.
        var parameters = new DisplayAttribute { Name = "N", Order = 100000 }.GetPropertyDisplayParameters();
        Assert.Equal((short.MaxValue, "N", "", true), (parameters.Order, parameters.Name, parameters.CategoryName, parameters.AutoGenerateField));
        Assert.Equal(short.MinValue, new DisplayAttribute { Order = -100000 }.GetPropertyDisplayParameters().Order);
        Assert.Equal(short.MaxValue, new DisplayAttribute().GetPropertyDisplayParameters().Order);
    }

    [Fact]
    public void ResourceStringReadsAStaticStringProperty()
    {
        Assert.Equal("Extra text", new ResourceString<TestTexts>(nameof(TestTexts.Extra)).Value);
        Assert.Equal("Extra text", new CategoryInfoResAttribute(typeof(TestTexts), "Extra", 3).Name);
        Assert.Throws<InvalidOperationException>(() => new ResourceString(typeof(TestTexts), "Missing").Value);
    }

    [Fact]
    public void GridRepresenterBuildsColumnsFromTheType()
    {
        var columns = new GridRepresenter<GridRow>().ColumnDescriptors;
        // The class attribute drops Skipped, and the remaining columns follow Order.
        Assert.Equal(["Size", "Name", "Quiet", "Price"], columns.Select(x => x.Name));
        Assert.Equal(new ColumnWidth(40), columns[0].Width);
        Assert.Null(columns[1].Width);
        Assert.Equal((false, true), (columns[2].IsVisible, columns[1].IsVisible));
        // Price gets its star width from the Money type because of PropertyType inference.
        Assert.Equal(new ColumnWidth(2, ColumnWidthUnit.Star), columns[3].Width);
    }

    [Fact]
    public void ColumnWidthFallsBackToThePropertyTypeAndInferenceNeedsIt()
    {
        Assert.True(ColumnWidthAttribute.TryGet(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Cost))).ColumnWidth.IsStar);
        Assert.Null(ColumnWidthAttribute.TryGet(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Plain))));
        Assert.Throws<InvalidOperationException>(() => ColumnWidthAttribute.TryGet(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Text))));
        // Auto widths compare equal whatever number they carry.
        Assert.Equal(new ColumnWidth(0, ColumnWidthUnit.Auto), new ColumnWidth(50, ColumnWidthUnit.Auto));
    }

    [Fact]
    public void PropertyValueAccessorGetsAndSetsThroughEveryOverload()
    {
        var probe = new WidthProbe();
        var plain = PropertyValueAccessor.Create(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Plain)));
        plain.SetValue(probe, "a");
        Assert.Equal("a", plain.GetValue(probe));

        var typed = PropertyValueAccessor.Create<WidthProbe, string>(nameof(WidthProbe.Plain));
        typed.SetValue(probe, "b");
        Assert.Equal("b", typed.GetValue(probe));
        Assert.Equal("b", PropertyValueAccessor.Create<WidthProbe>(nameof(WidthProbe.Plain)).GetValue(probe));
        Assert.Equal("b", PropertyValueAccessor.Create<WidthProbe, string>(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Plain))).GetValue(probe));

        var readOnly = PropertyValueAccessor.Create<WidthProbe>(typeof(WidthProbe).GetProperty(nameof(WidthProbe.ReadOnly)));
        Assert.Equal((true, false), (readOnly.IsGetAvailable, readOnly.IsSetAvailable));
        Assert.Throws<InvalidOperationException>(() => readOnly.SetValue(probe, 2));

        // Boxed so that SetValue changes the same struct instance that GetValue later reads.
        object spot = new Spot { X = 3 };
        var x = PropertyValueAccessor.Create(typeof(Spot).GetProperty(nameof(Spot.X)));
        x.SetValue(spot, 4);
        Assert.Equal(4, x.GetValue(spot));
        Assert.Equal(3, PropertyValueAccessor.Create<Spot, int>(nameof(Spot.X)).GetValue(new Spot { X = 3 }));
        // A static property is read with a null instance.
        Assert.Equal("Extra text", PropertyValueAccessor.Create<TestTexts, string>(nameof(TestTexts.Extra)).GetValue(null));
    }

    [Fact]
    public void PropertyValueAccessorRejectsPropertiesOfOtherTypes()
    {
        // A base-declared property is rejected for the derived type, and so are a missing name and
        // a mismatched value type.
        Assert.Throws<ArgumentException>(() => PropertyValueAccessor.Create<GridRow>(typeof(GridRowBase).GetProperty(nameof(GridRowBase.Size))));
        Assert.Throws<ArgumentException>(() => PropertyValueAccessor.Create<WidthProbe>("Missing"));
        Assert.Throws<ArgumentException>(() => PropertyValueAccessor.Create<WidthProbe, int>(nameof(WidthProbe.Plain)));
        Assert.Throws<ArgumentException>(() => PropertyValueAccessor.Create<WidthProbe, int>(typeof(WidthProbe).GetProperty(nameof(WidthProbe.Plain))));
    }
}
