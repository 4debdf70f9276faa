/*
 * Converts packed colors, finds the nearest BrickColor to an arbitrary color, and sorts and
 * categorizes BrickColors using the order, name and pickable data from BrickColorExts. Category
 * membership is read from BrickColorExts.CATEGORY_COLORS. Category names are resolved through
 * LocalizationManager translation keys.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using UnityEngine;
using ColorMine.ColorSpaces;
using ColorMine.ColorSpaces.Comparisons;
using UniRx;

public static class BrickColorUtils
{
    /// <summary>
    /// CIEDE2000 distance, which approximates perceived difference better than plain RGB distance.
    /// </summary>
    private static readonly IColorSpaceComparison COMPARISON_COLOR_SPACE = new CieDe2000Comparison();

	public static Color32 ToColor32(uint packedRgba)
	{
		// Byte 3 is red, then green, blue and alpha, so 0x11223344 gives r=0x11, g=0x22, b=0x33,
		// a=0x44.
		return new Color32((byte)((packedRgba >> 24) & 0xFF), (byte)((packedRgba >> 16) & 0xFF),
			(byte)((packedRgba >> 8)& 0xFF), (byte)((packedRgba ) & 0xFF));
	}

    public static BrickColor GetClosest(Color color)
    {
        // Unity's Color-to-Color32 conversion maps each 0..1 channel to a 0..255 byte.
        return GetClosest((Color32)color);
    }

    /// <summary>
    /// Find the closest color in the BrickColor enum for any arbitrary color.
    /// </summary>
    public static BrickColor GetClosest(Color32 color)
    {
        // Alpha is ignored on both sides of the comparison.
        var target = new Rgb { R = color.r, G = color.g, B = color.b };
        // Scores every enum value and takes the smallest distance. OrderBy is stable, so ties go
        // to the value that comes first from Enum.GetValues. An empty enum would give
        // default(BrickColor).
        return System.Enum.GetValues(typeof(BrickColor))
            .Cast<BrickColor>()
            .Select(x => Tuple.Create(x, x.ToColor32()))
            .Select(x => Tuple.Create(x.Item1, target.Compare(new Rgb {R = x.Item2.r, G = x.Item2.g, B = x.Item2.b}, COMPARISON_COLOR_SPACE)))
            .OrderBy(x => x.Item2)
            .Select(x => x.Item1)
            .FirstOrDefault();
    }

    public class CompareBrickColors : IComparer<BrickColor>
	{
	    /// <summary>
	    /// Sorts by order, then by display name, then by enum identifier, so colors with the same
	    /// order and name still get a fixed position. The string comparisons are culture-sensitive.
	    /// </summary>
	    public int Compare(BrickColor a, BrickColor b)
	    {
	        var result = a.GetOrder().CompareTo(b.GetOrder());
	        if (result == 0)
	        {
	            result = a.GetName().CompareTo(b.GetName());
	        }
	        if (result == 0)
	        {
	            result = a.ToString().CompareTo(b.ToString());
	        }

	        return result;
	    }
	}

	public static IList<BrickColor> GetOrdered(bool onlyPickable = true)
	{
	    // Filters before sorting, and each call returns a new list.
	    return System.Enum.GetValues(typeof (BrickColor))
	        .Cast<BrickColor>()
	        .Where(x => !onlyPickable || x.IsPickable())
	        .ToList()
	        .OrderBy(x => x, new CompareBrickColors())
	        .ToList();
	}

	private static bool isColor(BrickColor color, IEnumerable<BrickColor> candidates)
	{
        // A null candidate set counts as not containing the color.
        return candidates != null && candidates.Contains(color);
	}

	public static bool colorCategoryContainsColor(BrickColorCategory category, BrickColor color)
    {
	    // Returns false for a category with no entry in CATEGORY_COLORS.
	    return BrickColorExts.CATEGORY_COLORS.Any(x => x.Key == category && x.Value.Contains(color));
	}

	public static string nameForBrickColorCategory(BrickColorCategory category)
    {
	    if (category == BrickColorCategory.Black)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/BLACK");
	    }
	    if (category == BrickColorCategory.Blue)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/BLUE");
	    }
	    if (category == BrickColorCategory.White)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/WHITE");
	    }
	    if (category == BrickColorCategory.Yellow)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/YELLOW");
	    }
	    if (category == BrickColorCategory.Brown)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/BROWN");
	    }
	    if (category == BrickColorCategory.Green)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/GREEN");
	    }
	    if (category == BrickColorCategory.Orange)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/ORANGE");
	    }
	    if (category == BrickColorCategory.Red)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/RED");
	    }
	    if (category == BrickColorCategory.Grey)
	    {
	        return LocalizationManager.Instance.Translate("MISSIONBAY/GREY");
	    }
        // A category not matched above has no translation key and yields an empty string.
        return string.Empty;
    }
}
