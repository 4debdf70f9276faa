using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 22 (force points and ranks): the hangar's force meter shows the points and the progress through the rank; its info
// screen lays out the four rank badges with one star per rank reached and closes back to the camera swipes.
[Collection("Engine")]
public class ForceMeterTest : IDisposable
{
    readonly string m_dataPath = CoreScene.NewDataPath("forcemeter-test");

    public ForceMeterTest()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = m_dataPath;
    }

    public void Dispose()
    {
        CoreScene.Delete(m_dataPath);
    }

    static T Ui<T>(string name) where T : Component
    {
        return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
    }

    static int FilledStars(Transform badge)
    {
        var filled = 0;
        foreach (Transform child in badge)
        {
            var image = child.GetComponent<Image>();
            if (child.name.StartsWith("Indicator") && image.sprite.name == "indicator_dot_filled") filled++;
        }
        return filled;
    }

    [Fact]
    public void MeterShowsTheRankProgressAndTheInfoScreenStarsTheRanksReached()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var points = ForcePointsManager.Instance;
        points.resetForcePoints();
        points.addForcePoints(36000); // Jedi apprentice (35000) on the way to 45000
        points.getAcquiredPoints();

        var swipeHolder = new GameObject("Camera swipes");
        swipeHolder.SetActive(false);
        var meter = new GameObject("ForceMeter", typeof(RectTransform)).AddComponent<ForceMeter>();
        meter.cameraSwipeController = swipeHolder.AddComponent<CameraSwipeController>();
        meter.forceNumber = Ui<Text>("Number");
        meter.forceTitle = Ui<Text>("Title");
        meter.badgeIcon = Ui<Image>("BadgeIcon");
        meter.badgeFrame = Ui<Image>("BadgeFrame");
        meter.badgeCircle = Ui<Image>("BadgeCircle");
        meter.animationIcon = Ui<Image>("AnimationIcon");
        meter.infoIcon = Ui<Image>("InfoIcon");
        meter.forceBarTransform = (RectTransform)new GameObject("Bar", typeof(RectTransform)).transform;
        meter.levelupSound = new GameObject("LevelUp").AddComponent<AudioSource>();
        EngineHost.Step();

        Assert.Equal("36000", meter.forceNumber.text);
        // A tenth of the way from 35000 to 45000: 0.1 * (900 - 30) + 30.
        Assert.Equal(117f, meter.forceBarTransform.sizeDelta.x, 2);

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
        Assert.Equal(new[] { 4, 1, 0, 0 }, badges.ConvertAll(FilledStars).ToArray());

        info.transform.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(30);
        Assert.True(info == null);
        Assert.True(meter.cameraSwipeController.enabled);
    }
}
