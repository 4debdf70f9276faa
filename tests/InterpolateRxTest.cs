using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class InterpolateRxTest
{
	[Fact]
	public void EasesToTheTargetOverTheDurationThenCompletes()
	{
		EngineHost.Reset();
		var source = new UniRx.Subject<float>();
		var values = new List<float>();
		var completed = false;
		UniRx.ObservableExtensions.Subscribe(source.Interpolate(1f, InterpolateRx.SINE), x => values.Add(x), () => completed = true);

		source.OnNext(0f);
		source.OnNext(8f);
		source.OnCompleted();
		EngineHost.Run(2, 0.25f);
		// The source has completed, but the result waits until the easing is over.
		Assert.False(completed);
		EngineHost.Run(2, 0.25f);

		// The first value passes as is; then once per frame the sine curve from 0 to 8 over one second.
		Assert.Equal(0f, values[0]);
		var last = values.GetRange(values.Count - 4, 4);
		Assert.Equal(8f * (0.5f - 0.5f * Mathf.Cos(0.25f * Mathf.PI)), last[0], 3);
		Assert.Equal(4f, last[1], 3);
		Assert.Equal(8f * (0.5f - 0.5f * Mathf.Cos(0.75f * Mathf.PI)), last[2], 3);
		Assert.Equal(8f, last[3]);

		var count = values.Count;
		EngineHost.Run(3, 0.25f);
		Assert.True(completed);
		Assert.Equal(count, values.Count);
	}
}
