/*
 * Maps each BrickColor to a display name, a sort order and a pickable flag, and groups colors into
 * categories. Each lookup reads from one of two sources. When BrickColorExtras.UseStored is set,
 * it reads the stored tuples in BrickColorExtras.Instance.Extras. Otherwise it reads the
 * BrickColorExtrasAttribute on the matching enum field through reflection. Color conversion
 * unpacks the enum's numeric value through BrickColorUtils.ToColor32.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Scripting;
using UniRx;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false), Preserve]
public class BrickColorExtrasAttribute : Attribute
{
	[Preserve]
	public string Name { get; set; }

	/// <summary>
	/// Defaults to int.MaxValue, so an attributed color that sets no Order sorts after every color
	/// with an explicit one.
	/// </summary>
	private int _order = int.MaxValue;
	[Preserve]
	public int Order
	{
		get { return _order; }
		set { _order = value; }
	}

	/// <summary>
	/// Defaults to true, so an attribute only has to state Pickable to exclude a color.
	/// </summary>
	private bool _pickable = true;
	[Preserve]
	public bool Pickable
	{
		get { return _pickable; }
		set { _pickable = value; }
	}
}

public static class BrickColorExts
{
	/// <summary>
	/// Built once at type initialization. A color may appear under no category, and categories not
	/// listed here have no entry.
	/// </summary>
	public static
		readonly IDictionary<BrickColorCategory, IEnumerable<BrickColor>> CATEGORY_COLORS = (
			new Tuple<BrickColorCategory, BrickColor[]>[] {
				Tuple.Create(BrickColorCategory.Black,
					new[] {
						BrickColor.Color0x101010, BrickColor.Color0x262626
					}
				),
				Tuple.Create(BrickColorCategory.Grey,
					new[] {
						BrickColor.Color0x535353, BrickColor.Color0x7C7C7C, BrickColor.Color0xCBC8C1,
						BrickColor.Color0xE8E7E5
					}
				),
				Tuple.Create(BrickColorCategory.White,
					new[] {
						BrickColor.Color0xFFFFFF
					}
				),
				Tuple.Create(BrickColorCategory.Red,
					new[] {
						BrickColor.Color0x8F2B2B, BrickColor.Color0xA10000, BrickColor.Color0xB5241D, BrickColor.Color0xD80008
					}
				),
				Tuple.Create(BrickColorCategory.Orange,
					new[] {
						BrickColor.Color0xF66D0D
					}
				),
				Tuple.Create(BrickColorCategory.Yellow,
					new[] {
						BrickColor.Color0xFFB801, BrickColor.Color0xFFCC3D, BrickColor.Color0xFED36A
					}
				),
				Tuple.Create(BrickColorCategory.Brown,
					new[] {
						BrickColor.Color0x995C18, BrickColor.Color0xB09A72, BrickColor.Color0xBAAD94,
						BrickColor.Color0x48383B
					}
				),
				Tuple.Create(BrickColorCategory.Green,
					new[] {
						BrickColor.Color0x7A8A66
					}
				),
				Tuple.Create(BrickColorCategory.Blue,
					new[] {
						BrickColor.Color0x014691, BrickColor.Color0xB2C3CA
					}
				)
			}.ToDictionary(x => x.Item1, x => x.Item2.AsEnumerable())
		);

    public static UnityEngine.Color32 ToColor32(this BrickColor brickColor)
    {
        // Unpacks the enum value as RGBA with red in the top byte.
        return BrickColorUtils.ToColor32((uint) brickColor);
    }

    public static UnityEngine.Color ToColor(this BrickColor brickColor)
    {
        return ToColor32(brickColor);
    }

    public static string GetName(this BrickColor brickColor)
    {
        // A stored entry or attribute without a name falls back to the enum identifier.
        if (BrickColorExtras.UseStored)
            return GetExtrasValue(brickColor, x => x.Item3) ?? brickColor.ToString();

        return GetAttributeValue(brickColor, x => x.Name) ?? brickColor.ToString();
    }

    public static string ToHexString(this BrickColor color)
    {
        var c32 = ToColor32(color);
        // Packs only red, green and blue into 24 bits and drops alpha: r=0x12, g=0xAB, b=0x05
        // gives 0x12AB05, printed as "12AB05".
        var result = ((c32.r << 16) | (c32.g << 8) | (c32.b)).ToString("X6");
        return result;
    }

    public static int GetOrder(this BrickColor brickColor)
    {
        // A color with no stored entry gets 0 here, and one with no attribute gets 0 below. Both
        // sort ahead of attributed colors left at the int.MaxValue default.
        if (BrickColorExtras.UseStored)
            return GetExtrasValue(brickColor, x => x.Item1);

        return GetAttributeValue(brickColor, x => x.Order);
    }

    public static bool IsPickable(this BrickColor brickColor)
    {
        // The stored path treats colors with no entry as pickable. The attribute path returns
        // false when the field has no attribute.
        if (BrickColorExtras.UseStored)
            return GetExtrasValue(brickColor, x => x.Item2, true);

        return GetAttributeValue(brickColor, x => x.Pickable);
    }

    /// <summary>
    /// When the caller omits the [Optional] fallback, it is default(T). A null Extras dictionary
    /// also yields the fallback.
    /// </summary>
    static T GetExtrasValue<T>(BrickColor brickColor, Func<Tuple<int, bool, string>, T> expression, [Optional] T fallback)
    {
        var extras = BrickColorExtras.Instance.Extras;
        Tuple<int, bool, string> value;
        if (extras != null && extras.TryGetValue(brickColor, out value))
        {
            return expression(value);
        }
        return fallback;
    }

    static T GetAttributeValue<T>(BrickColor brickColor, Func<BrickColorExtrasAttribute, T> expression)
    {
        // Enum.ToString returns a number for a value with no named member, so GetField finds
        // nothing and default(T) is returned.
        var fInfo = brickColor.GetType().GetField(brickColor.ToString());
        if (fInfo == null)
            return default(T);

        var attribute = fInfo
            .GetCustomAttributes(typeof(BrickColorExtrasAttribute), false)
            .Cast<BrickColorExtrasAttribute>()
            .FirstOrDefault();
        if (attribute == null)
            return default(T);

        return expression(attribute);
    }
}
