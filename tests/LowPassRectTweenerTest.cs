/*
 * Drives a LowPassRectTweener that copies a source transform's local position onto its own object
 * through a filter with alpha 0.5, one physics step at a time. When the source moves from 4 to 8,
 * one step lands at 4 + 0.5 × (8 − 4) = 6.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LowPassRectTweenerTest
{
	[Fact]
	public void FollowsItsRuleThroughTheFilterAndLeavesOtherChannels()
	{
		EngineHost.Reset();
		var source = new GameObject("source").transform;
		source.localPosition = new Vector3(4f, 0f, 0f);
		var tweened = new GameObject("tweened");
		// A non-default scale, so the last assert can tell whether the tweener touched a channel
		// that has no rule.
		tweened.transform.localScale = Vector3.one * 3f;
		var tweener = tweened.AddComponent<LowPassRectTweener>();
		tweener.transformRules = new[] { new LowPassRectTweener.TransformRule {
			destinationType = LowPassRectTweener.DestinationType.LocalPosition,
			sourceType = LowPassRectTweener.TransformSourceType.LocalPosition,
			sourceScale = Vector3.one, source = source } };
		tweener.lowPassFilters = new[] { new LowPassRectTweener.LowPassFilter { alpha = 0.5f } };

		// Start snaps onto the target.
		EngineHost.Step(Time.fixedDeltaTime);
		Assert.Equal(4f, tweened.transform.localPosition.x, 4);

		// Then each physics step covers half the gap; scale has no rule and is left alone.
		source.localPosition = new Vector3(8f, 0f, 0f);
		EngineHost.Step(Time.fixedDeltaTime);
		Assert.Equal(6f, tweened.transform.localPosition.x, 4);
		Assert.Equal(Vector3.one * 3f, tweened.transform.localScale);
	}
}
