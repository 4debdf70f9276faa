/*
 * Three tests of debug tools, each on a freshly reset engine: a scene stripper given a keep list
 * and a destroy list, a frame-rate label refreshed on a timer, and a segment debug menu whose
 * buttons mirror a ship's connector tree and attach or detach parts when clicked. Frames are
 * stepped by hand, so each check sees the state after the components have had their turn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 35: the debug tools on their objects: the scene stripper's keep and destroy lists, the frame-rate label, the segment debug menu.
[Collection("Engine")]
public class DebugToolsTest
{
	/// <summary>
	/// A component with no behaviour, there only so the test can check that the kept object still
	/// has it after stripping.
	/// </summary>
	class Spinner : MonoBehaviour { }

	[Fact]
	public void StripSceneSparesTheObjectsItIsToldToKeepAndDestroysTheNamedOnes()
	{
		EngineHost.Reset();
		var kept = new GameObject("Kept");
		kept.AddComponent<Spinner>();
		var doomed = new GameObject("Doomed");
		doomed.AddComponent<Light>(); // a kept type, destroyed because it is named
		var strip = new GameObject("Strip").AddComponent<StripScene>();
		strip.preserveGameObjects = new[] { kept };
		strip.destroyGameObjects = new[] { doomed };
		// One frame before Run and one after, so the objects are in play when the stripper runs
		// and any deferred destroy has taken effect before the checks.
		EngineHost.Step();
		strip.Run();
		EngineHost.Step();

		Assert.True(kept.GetComponent<Spinner>() != null);
		// Unity's equality reports a destroyed object as null, so this passes only once the object
		// is gone.
		Assert.True(doomed == null);
	}

	[Fact]
	public void FpsTextShowsTheFilteredFrameRateEveryHalfSecond()
	{
		EngineHost.Reset();
		var fps = new GameObject("Fps").AddComponent<FpsText>();
		var label = new GameObject("Label").AddComponent<Text>();
		label.transform.SetParent(fps.transform, false);
		EngineHost.Step(1f / 50f);
		Assert.Equal("FPS: 50.00", label.text);
		EngineHost.Run(10, 1f / 25f); // 0.4 s: not refreshed yet
		Assert.Equal("FPS: 50.00", label.text);
		// Four more seconds at 25 frames a second give the filtered rate time to settle and the
		// label several refreshes.
		EngineHost.Run(100, 1f / 25f);
		Assert.Equal("FPS: 25.00", label.text);
	}

	[Fact]
	public void SegmentMenuListsTheTreeAndItsButtonsAttachAndDetachParts()
	{
		string data = CoreScene.NewGame();
		CoreScene.StartGameState();
		var ship = new GameObject("Ship").AddComponent<ModelSegment>();
		ship.LoadSpecification("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"XW_L_Wing\"}},\"Model\":\"XW_Core\"},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}");
		var prefab = new GameObject("ButtonPrefab", typeof(RectTransform)).AddComponent<Button>();
		new GameObject("Text", typeof(RectTransform)).AddComponent<Text>().transform.SetParent(prefab.transform, false);
		prefab.gameObject.SetActive(false);
		var menu = new GameObject("Menu", typeof(RectTransform)).AddComponent<ModelSegmentDebugMenu>();
		menu.segment = ship;
		menu.buttonPrefab = prefab;
		EngineHost.Run(2);

		// Labels can repeat, so the buttons are grouped by label and the first one is taken, which
		// keeps ToDictionary from throwing on a duplicate key.
		System.Func<Dictionary<string, Button>> buttons = () => menu.GetComponentsInChildren<Button>()
			.GroupBy(b => b.GetComponentInChildren<Text>().text).ToDictionary(g => g.Key, g => g.First());
		// A filled connector reads "connector : part" and an empty one its bare name; the filter
		// drops every connector label except the wings'.
		Assert.Equal(new[] { "Connector_L_Wing : XW_L_Wing", "Connector_R_Wing", "Ship : XW_Core" },
			buttons().Keys.Where(k => !k.StartsWith("Connector_") || k.Contains("Wing")).OrderBy(k => k).ToArray());
		Transform right = ship.GetConnectors(ModelSegmentType.R_Wing).Single();
		Transform left = ship.GetConnectors(ModelSegmentType.L_Wing).Single();

		buttons()["Connector_R_Wing"].OnPointerClick(new PointerEventData(EventSystem.current));
		EngineHost.Run(2);
		Assert.StartsWith("Connector_R_Wing : ", buttons().Keys.Single(k => k.StartsWith("Connector_R_Wing")));
		Assert.NotNull(ModelSegment.GetCurrentPrefab(right));

		buttons()["Connector_L_Wing : XW_L_Wing"].OnPointerClick(new PointerEventData(EventSystem.current));
		EngineHost.Run(2);
		Assert.Null(ModelSegment.GetCurrentPrefab(left));
		Assert.Contains("Connector_L_Wing", buttons().Keys);
		CoreScene.Delete(data);
	}
}
