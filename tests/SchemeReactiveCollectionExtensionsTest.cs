/*
 * Checks how AsReadOnlyCollectionProperty publishes a ReactiveCollection's contents. Without an
 * argument, the current contents arrive on subscribe and each change is published at once. With an
 * argument of 1, changes made within a frame reach subscribers as one publication once the engine
 * runs frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SchemeReactiveCollectionExtensionsTest
{
	[Fact]
	public void ReplacingAnItemPublishesAtOnce()
	{
		EngineHost.Reset();
		var schemes = new UniRx.ReactiveCollection<string> { "red", "blue" };
		var seen = new List<string[]>();
		UniRx.ObservableExtensions.Subscribe(schemes.AsReadOnlyCollectionProperty(), x => seen.Add(x.ToArray()));

		schemes[1] = "green";

		Assert.Equal(2, seen.Count);
		Assert.Equal(new[] { "red", "blue" }, seen[0]);
		Assert.Equal(new[] { "red", "green" }, seen[1]);
	}

	[Fact]
	public void ThrottledChangesWithinAFrameArriveAsOnePublication()
	{
		EngineHost.Reset();
		var schemes = new UniRx.ReactiveCollection<string> { "red" };
		var seen = new List<string[]>();
		UniRx.ObservableExtensions.Subscribe(schemes.AsReadOnlyCollectionProperty(1), x => seen.Add(x.ToArray()));

		schemes.Add("blue");
		schemes.Add("green");
		schemes.Move(2, 0);
		Assert.Single(seen);
		// Three frames let the throttle fire. The single snapshot shows both Adds and then Move(2,
		// 0): red, blue, green becomes green, red, blue.
		EngineHost.Run(3);

		Assert.Equal(2, seen.Count);
		Assert.Equal(new[] { "green", "red", "blue" }, seen[1]);
	}
}
