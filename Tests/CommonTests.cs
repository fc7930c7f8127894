/*
 * Checks two Tool helpers: that ColorToString output parses back to the same colour, and that
 * Reverser orders a list by a named property in either direction.
 */
using System.Collections.Generic;
using System.Drawing;
using Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CommonTests
{
    class Item
    {
        public int Count { get; set; }
    }

    [Fact]
    public void ColorToStringIsReadBackByStringToColor()
    {
        Color c = Color.FromArgb(1, 128, 255);
        // ToArgb compares packed values; FromArgb(r, g, b) is opaque, so alpha matches on both
        // sides.
        Assert.Equal(c.ToArgb(), Tool.StringToColor(Tool.ColorToString(c)).ToArgb());
    }

    [Fact]
    public void ReverserSortsByTheNamedProperty()
    {
        List<Item> list = new List<Item> { new Item { Count = 2 }, new Item { Count = 9 }, new Item { Count = 5 } };
        // Reverser finds Count by reflection, so it must be a public property; DESC negates each
        // comparison.
        list.Sort(new Tool.Reverser<Item>(typeof(Item), "Count", Tool.ReverserInfo.Direction.DESC));
        Assert.Equal(new[] { 9, 5, 2 }, list.ConvertAll(i => i.Count));
        list.Sort(new Tool.Reverser<Item>(typeof(Item), "Count", Tool.ReverserInfo.Direction.ASC));
        Assert.Equal(new[] { 2, 5, 9 }, list.ConvertAll(i => i.Count));
    }
}
