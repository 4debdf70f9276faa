/*
 * Tests of force points and ranks, each on a reset engine with its own data folder: the force
 * meter counting saved points up into a new rank, its info screen starring the ranks reached and
 * handing the camera swipes back on close, and the manager's rank lookups on both sides of their
 * thresholds. Meter builds the meter with a plain child for each field it draws into.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 22: force points gained elsewhere are saved, count up on the force meter into the next rank with the
// badge animation; the meter's info screen stars the ranks reached and closes back to the camera swipes; ranks
// follow the point thresholds.
[Collection("Engine")]
public class ForcePointsTest : IDisposable
{
	public void Dispose() { TunnelScene.Clean(); }

	// The hangar's force meter with a child for each of its texts, images and the bar.
	static ForceMeter Meter()
	{
		var meter = new GameObject("ForceMeter", typeof(RectTransform)).AddComponent<ForceMeter>();
		// Fills every public Text, Image or RectTransform field with a new child named after the
		// field; a RectTransform field gets the child's transform, the others a new component of
		// the field's type.
		foreach (var field in typeof(ForceMeter).GetFields().Where(f => f.FieldType == typeof(Text) || f.FieldType == typeof(Image) || f.FieldType == typeof(RectTransform)))
		{
			var child = new GameObject(field.Name, typeof(RectTransform));
			child.transform.SetParent(meter.transform, false);
			field.SetValue(meter, field.FieldType == typeof(RectTransform) ? child.transform : (object)child.AddComponent(field.FieldType));
		}
		meter.levelupSound = meter.gameObject.AddComponent<AudioSource>();
		return meter;
	}

	[Fact]
	public void NewPointsCountUpIntoTheNextRank()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = TunnelScene.DataPath = CoreScene.NewDataPath("force-meter-test");
		TunnelScene.Sounds();
		// Forgetting the manager between the two adds makes the next instance load the saved 5950
		// from the data folder, so those count as held before and the 100 as newly gained.
		CoreScene.Forget(typeof(ForcePointsManager));
		ForcePointsManager.Instance.addForcePoints(5950);
		CoreScene.Forget(typeof(ForcePointsManager));
		ForcePointsManager.Instance.addForcePoints(100);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Transitions/Screen Transition"));

		var meter = Meter();
		EngineHost.Step();
		Assert.Equal("5950", meter.forceNumber.text);
		Assert.Equal(LocalizationManager.Instance.Translate("FORCELEVEL/PADAWAN").ToUpper(), meter.forceTitle.text);
		Assert.Equal("force_badge_padawan_0_stars", meter.badgeIcon.sprite.name);
		// The bar width is 30 plus 870 times the share of the rank: 5950/6000 × 870 + 30 = 892.75.
		Assert.Equal(5950f / 6000f * 870f + 30f, meter.forceBarTransform.sizeDelta.x, 1);

		Assert.True(EngineHost.RunUntil(() => meter.badgeCircle.gameObject.activeSelf, 200));
		Assert.True(int.Parse(meter.forceNumber.text) >= 6000);
		Assert.Equal("force_badge_padawan_1_stars", meter.badgeIcon.sprite.name);
		Assert.True(EngineHost.RunUntil(() => meter.forceNumber.text == "6050", 200));
		// Past 6000 the bar starts over: 50/6000 × 870 + 30 = 37.25.
		Assert.Equal(50f / 6000f * 870f + 30f, meter.forceBarTransform.sizeDelta.x, 1);
		EngineHost.Run(60);
		Assert.Equal(LocalizationManager.Instance.Translate("FORCELEVEL/PADAWAN1").ToUpper(), meter.forceTitle.text);
	}

	/// <summary>
	/// The stars a badge shows: its children named Indicator whose sprite is the filled dot.
	/// </summary>
	static int FilledStars(Transform badge)
	{
		var filled = 0;
		foreach (Transform child in badge)
			if (child.name.StartsWith("Indicator") && child.GetComponent<Image>().sprite.name == "indicator_dot_filled") filled++;
		return filled;
	}

	[Fact]
	public void TheInfoScreenStarsTheRanksReached()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = TunnelScene.DataPath = CoreScene.NewDataPath("force-info-test");
		new GameObject("SoundManager").AddComponent<SoundManager>();
		var points = ForcePointsManager.Instance;
		points.resetForcePoints();
		points.addForcePoints(36000); // Jedi apprentice (35000) on the way to 45000
		points.getAcquiredPoints();

		var swipeHolder = new GameObject("Camera swipes");
		// The swipe controller sits on an inactive object, so it never runs; only its enabled flag
		// is checked, which the info screen turns off and closing turns back on.
		swipeHolder.SetActive(false);
		var meter = Meter();
		meter.cameraSwipeController = swipeHolder.AddComponent<CameraSwipeController>();
		EngineHost.Step();

		meter.showInfoScreen();
		Assert.False(meter.cameraSwipeController.enabled);
		EngineHost.Run(30);
		var info = UnityEngine.Object.FindObjectOfType<ForceMeterInfo>();
		Assert.Equal(1f, info.GetComponent<CanvasGroup>().alpha);
		// Scaled from the 2560x1440 reference to the 1280x720 screen.
		Assert.Equal(0.5f, info.GetComponent<Canvas>().scaleFactor, 3);

		var badges = new System.Collections.Generic.List<Transform>();
		foreach (Transform child in info.transform)
			if (child.name.StartsWith("Badge")) badges.Add(child);
		Assert.Equal(4, badges.Count);
		// 36000 points fill the first badge's four stars and one of the second's; the last two
		// badges stay empty.
		Assert.Equal(new[] { 4, 1, 0, 0 }, badges.ConvertAll(FilledStars).ToArray());

		info.transform.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
		EngineHost.Run(30);
		Assert.True(info == null);
		Assert.True(meter.cameraSwipeController.enabled);
	}

	[Fact]
	public void RanksFollowThePointThresholds()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = TunnelScene.DataPath = CoreScene.NewDataPath("force-rank-test");
		CoreScene.Forget(typeof(ForcePointsManager));
		var points = ForcePointsManager.Instance;
		// Each threshold is checked from both sides: 5999 is rank 1 and 6000 rank 2, 44999 rank 5
		// and 45000 rank 6, and the top rank 16 starts at 2000000 and holds up to int.MaxValue.
		Assert.Equal(new[] { 1, 2, 5, 6, 15, 16, 16 }, new[] { 5999, 6000, 44999, 45000, 1999999, 2000000, int.MaxValue }.Select(p => points.forceLevelForPoints(p).level).ToArray());
		Assert.Equal(4, points.nextForceLevel(points.getForceLevel(3)).level);
		// At the top rank nextForceLevel stays on 16, and from null it gives rank 2.
		Assert.Equal(16, points.nextForceLevel(points.getForceLevel(16)).level);
		Assert.Equal(2, points.nextForceLevel(null).level);
		Assert.Equal(new[] { MissionsManager.ReplicaMissionNumbers.Start, MissionsManager.ReplicaMissionNumbers.Pirate, MissionsManager.ReplicaMissionNumbers.Tie, MissionsManager.ReplicaMissionNumbers.EscapePod },
			points.replicaMissionsForLevel(points.getForceLevel(5)).ToArray());
	}
}
