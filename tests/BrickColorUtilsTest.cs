/*
 * Checks BrickColorUtils: category membership of colours, nearest-colour lookup and the ordered
 * list of pickable colours.
 */
using UnityEngine;
using Xunit;

public class BrickColorUtilsTest
{
	[Fact]
	public void CategoryHoldsOnlyItsListedColours()
	{
		Assert.True(BrickColorUtils.colorCategoryContainsColor(BrickColorCategory.Red, BrickColor.Color0xB5241D));
		Assert.False(BrickColorUtils.colorCategoryContainsColor(BrickColorCategory.Blue, BrickColor.Color0xB5241D));
		// No colour required: the category holds no colours.
		Assert.False(BrickColorUtils.colorCategoryContainsColor(BrickColorCategory.NoColorRequired, BrickColor.Color0x101010));
	}

	[Fact]
	public void ClosestColourIsTheNearestBrickColour()
	{
		// Each channel of the given colour lies within 5 of the expected brick colour, so it is
		// expected to win as nearest.
		Assert.Equal(BrickColor.Color0x014691, BrickColorUtils.GetClosest(new Color32(0x05, 0x4A, 0x8C, 0xFF)));
		Assert.Equal(BrickColor.Color0xFFFFFF, BrickColorUtils.GetClosest(Color.white));
		Assert.Equal("B5241D", BrickColorUtils.GetClosest(new Color32(0xB0, 0x26, 0x20, 0xFF)).ToHexString());
	}

	[Fact]
	public void PickableColoursComeInTheirOrder()
	{
		var ordered = BrickColorUtils.GetOrdered();
		// Twenty-two pickable colours are expected, with White first.
		Assert.Equal(22, ordered.Count);
		Assert.Equal(BrickColor.Color0xFFFFFF, ordered[0]);
		Assert.Equal("White", ordered[0].GetName());
		// Each order value must be strictly greater than the one before, so no two colours share
		// an order value.
		for (int i = 1; i < ordered.Count; i++)
			Assert.True(ordered[i - 1].GetOrder() < ordered[i].GetOrder());
	}
}
