using System;
using UnityEngine;
using Xunit;

// BrickColorUtils.GetClosest: any colour maps to the perceptually nearest brick colour (CIEDE2000).
public class BrickColorTest
{
    [Fact]
    public void ASlightlyOffColourMapsBackToItsBrickColour()
    {
        foreach (BrickColor brick in Enum.GetValues(typeof(BrickColor)))
        {
            Color32 c = brick.ToColor32();
            var near = new Color32((byte)Math.Min(255, c.r + 3), (byte)Math.Max(0, c.g - 3), c.b, 255);
            Color32 found = BrickColorUtils.GetClosest(near).ToColor32();
            Assert.Equal(new[] { c.r, c.g, c.b }, new[] { found.r, found.g, found.b });
        }
    }
}
