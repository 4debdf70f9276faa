/*
 * Builds, at runtime, a full-screen overlay with four badges for the rank tiers that start at
 * levels 1, 5, 9 and 13, each with four dots showing progress within that tier. showForceMeterInfo
 * creates the host object and calls setUpForceMeterInfo to add the canvas, scaler, background,
 * close button and badges, then fades the CanvasGroup in. Each badge compares its tier with the
 * player's current level from ForcePointsManager. Closing fades the overlay out and destroys it,
 * which fires OnDestroyCallBack.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceMeterInfo : MonoBehaviour {

	public delegate void OnDestroyDelegate();
	/// <summary>
	/// Optional hook run from OnDestroy, so callers learn the panel is gone whether it was closed
	/// by the button or destroyed another way.
	/// </summary>
	public OnDestroyDelegate OnDestroyCallBack;

	void OnDestroy() {

		if(OnDestroyCallBack != null) {

			OnDestroyCallBack();

		}

	}

	public static ForceMeterInfo showForceMeterInfo () {

		// Create empty GameObject to host info panel
		GameObject dialogueHost = new GameObject();

		// Add dialogue behaviour to panel
		ForceMeterInfo dialogue = dialogueHost.AddComponent<ForceMeterInfo>();

		// Init Dialogue
		dialogue.setUpForceMeterInfo();


		// The CanvasGroup exists only after setUpForceMeterInfo has added it, so this lookup must
		// follow that call; it starts at alpha 0 and is tweened to 1 over 0.3 seconds.
		CanvasGroup canvasGroup = dialogue.gameObject.GetComponent<CanvasGroup>();

		LeanTween.value(dialogue.gameObject, x => {
			canvasGroup.alpha= x;
		}, 0f, 1f, 0.3f).setEase(LeanTweenType.easeOutQuad);

		return dialogue;

	}

	/**
	 * Set up Info Panels
	 */
	public void setUpForceMeterInfo () {

		// The host object itself becomes the overlay canvas; createBadge later finds this Canvas
		// with GetComponent to parent each badge.
		Canvas canvas = gameObject.AddComponent<Canvas>();

		gameObject.name = "Canvas: ForceMeterInfo";

		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		
		// Without a GraphicRaycaster on the canvas, the close button would receive no clicks.
		canvas.gameObject.AddComponent<GraphicRaycaster>();
		
		// A very high sorting order draws this overlay above screen-space canvases with lower
		// values.
		canvas.sortingOrder = 9999;

		CanvasGroup canvasGroup = gameObject.AddComponent<CanvasGroup>();

		canvasGroup.alpha = 0f;

		// Layout scales from a 2560x1440 reference, weighting width and height equally, so the
		// fixed offsets used for the badges and the close button keep their proportions on other
		// screens.
		CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
		
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		
		scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		
		scaler.referenceResolution = new Vector2(2560, 1440);
		
		scaler.matchWidthOrHeight = 0.5f;

		Image background = new GameObject().AddComponent<Image>();
		background.transform.SetParent(canvas.transform);
		background.name = "BackgroundImage";
		// Anchors at both corners with a zero sizeDelta stretch the background over the whole
		// canvas.
		background.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
		background.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
		background.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
		background.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);
		background.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
		background.color = new Color(0, 4f / 255f, 50f / 255f, 0.7019608f);

		// Close button
		GameObject closeBtnOrange = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/BTN-CLOSE-RESOURCES-CONTAINER", typeof(GameObject)));
		// The Button is reparented onto this canvas before the instantiated prefab root is
		// destroyed below, which detaches it from the container being removed.
		Button closeBtn = closeBtnOrange.GetComponentInChildren<Button>();
		closeBtn.gameObject.AddComponent<ButtonKeyCode>();
		closeBtn.transform.SetParent(canvas.transform);
		closeBtn.name = "CloseButton";
		closeBtn.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
		closeBtn.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
		closeBtn.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
		// Anchored to the top-left corner, the button sits 180 units right and 130 units down, in
		// reference-resolution units.
		closeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(180f, -130f);
		closeBtn.gameObject.AddComponent<ButtonSound>();
		
		// Closing mirrors the fade-in, tweening alpha from 1 to 0 over 0.3 seconds, and destroys
		// the whole overlay only when the tween completes, which in turn runs OnDestroyCallBack.
		closeBtn.onClick.AddListener(() =>
		{

			LeanTween.value(this.gameObject, x => {
				canvasGroup.alpha= x;
			}, 1f, 0f, 0.3f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => {
				GameObject.Destroy(gameObject);
			});

		});
		
		// By this point the button has been moved under the canvas, so only the prefab's leftover
		// container is removed.
		GameObject.Destroy(closeBtnOrange.gameObject);

		// Create 4 badge sets

		Image padawanBadge = createBadge(ForcePointsManager.Instance.getForceLevel(1));
		// getForceLevel is 1-based, and levels 1, 5, 9 and 13 start each four-level tier in the
		// manager's list; the badges sit 400 units apart, centred on the canvas.
		padawanBadge.rectTransform.anchoredPosition = new Vector2(-600f, 0f);

		Image apprenticeBadge = createBadge(ForcePointsManager.Instance.getForceLevel(5));
		apprenticeBadge.rectTransform.anchoredPosition = new Vector2(-200f, 0f);

		Image knightBadge = createBadge(ForcePointsManager.Instance.getForceLevel(9));
		knightBadge.rectTransform.anchoredPosition = new Vector2(200f, 0f);

		Image masterBadge = createBadge(ForcePointsManager.Instance.getForceLevel(13));
		masterBadge.rectTransform.anchoredPosition = new Vector2(600f, 0f);

	}

	/// <summary>
	/// Builds one badge for the tier that starts at baseLevel. The player's current level decides
	/// the dot count, which level's title and points are shown, and whether the badge is dimmed.
	/// The frame sprite and texts come from levelToUse, while the inner icon always comes from
	/// baseLevel.
	/// </summary>
	private Image createBadge(ForceLevel baseLevel) {

		// Stars: a current level of at least base+3 gives 4, a level below base gives 0, otherwise
		// current-base+1. For base 5: current 7 gives 3 stars and shows level 7; current 9 gives 4
		// stars and shows level 8; current 2 gives 0 stars and shows level 5, dimmed.
		ForceLevel currentLevel = ForcePointsManager.Instance.currentForceLevel();

		// Determine number of stars to show
		int starCount = currentLevel.level >= baseLevel.level + 3 ? 4 : (currentLevel.level < baseLevel.level ? 0 : (currentLevel.level - baseLevel.level) + 1);

		// Use current level header if we totally passed this,
		// or just show base level if we haven't reached.
		// Either way we use base level icon
		ForceLevel levelToUse = currentLevel.level >= baseLevel.level + 3 ? ForcePointsManager.Instance.getForceLevel(baseLevel.level + 3) : (currentLevel.level < baseLevel.level ? baseLevel : currentLevel);

		// Badge
		Image badge = new GameObject().AddComponent<Image>();
		// Badges hang directly off the Canvas added in setUpForceMeterInfo, so this must run after
		// that component exists.
		badge.transform.SetParent(this.gameObject.GetComponent<Canvas>().transform);
		badge.name = "Badge " + levelToUse.displayName;
		badge.sprite = levelToUse.badgeFrameSprite;
		badge.SetNativeSize();

		Image badgeIcon = new GameObject().AddComponent<Image>();
		badgeIcon.transform.SetParent(badge.transform);
		badgeIcon.name = "Icon";
		badgeIcon.sprite = baseLevel.badgeIconSprite;
		badgeIcon.SetNativeSize();
		badgeIcon.rectTransform.anchoredPosition = new Vector2(0, 15f);

		// Badge title

		Text badgeTitle = new GameObject().AddComponent<Text>();
		badgeTitle.transform.SetParent(badge.transform);
		badgeTitle.text = levelToUse.displayName.ToUpper();
		badgeTitle.name = "Title";
		badgeTitle.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0.5f);
		badgeTitle.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0.5f);
		badgeTitle.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
		// Horizontal stretch anchors plus a 40-unit sizeDelta make the title slightly wider than
		// the badge, 235 units below its centre, with long rank names wrapping.
		badgeTitle.GetComponent<RectTransform>().sizeDelta = new Vector2(40f, 100f);
		badgeTitle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -235f);
		badgeTitle.color = new Color(184f / 255f, 246f / 255f, 1f);
		badgeTitle.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		badgeTitle.horizontalOverflow = HorizontalWrapMode.Wrap;
		badgeTitle.alignment = TextAnchor.UpperCenter;
		badgeTitle.fontSize = 32;

		// Points

		Text pointsText = new GameObject().AddComponent<Text>();
		pointsText.transform.SetParent(badge.transform);
		// Shows the threshold of levelToUse; the N0 format adds group separators and no decimals.
		pointsText.text = levelToUse.requiredPoints.ToString("N0");
		pointsText.name = "Points";
		pointsText.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 100f);
		pointsText.GetComponent<RectTransform>().anchoredPosition = new Vector2(-25f, -155f);
		pointsText.color = new Color(13f / 255f, 180f / 255f, 1f);
		pointsText.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		pointsText.alignment = TextAnchor.MiddleCenter;
		pointsText.fontSize = 32;

		// The points label grows to its text width, so the brick icon anchored to its right edge
		// follows the length of the number.
		ContentSizeFitter sizeFitter = pointsText.gameObject.AddComponent<ContentSizeFitter>();

		sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

		Image pointsIcon = new GameObject().AddComponent<Image>();
		pointsIcon.transform.SetParent(pointsText.transform);
		pointsIcon.name = "Icon";
		pointsIcon.sprite = Resources.Load<Sprite>("Icons/MissionObjectives/MissionColorBricks/lego_brick_white");
		pointsIcon.SetNativeSize();
		// Anchored at the label's right edge with a left pivot, the icon starts 15 units after the
		// last digit and is drawn at quarter scale.
		pointsIcon.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0.5f);
		pointsIcon.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0.5f);
		pointsIcon.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
		pointsIcon.rectTransform.anchoredPosition = new Vector2(15f, 3f);
		pointsIcon.rectTransform.localScale = new Vector2(0.25f, 0.25f);
		pointsIcon.color = new Color(13f / 255f, 180f / 255f, 1f, 0.9f);

		// Indicators

		createIndicator(0, starCount > 0, badge.transform);
		// Like the call above, dot i is filled when starCount exceeds i, so 2 stars fill dots 0
		// and 1 only.
		createIndicator(1, starCount > 1, badge.transform);
		createIndicator(2, starCount > 2, badge.transform);
		createIndicator(3, starCount > 3, badge.transform);

		// Scaling the badge also scales every child: icon, texts and dots.
		badge.rectTransform.localScale = new Vector3(1.5f, 1.5f, 1f);

		// Only a tier not yet reached has the colour channels of every part halved; the
		// three-argument Color constructor also sets alpha to 1.
		if (starCount <= 0) {

			badgeIcon.color = new Color(badgeIcon.color.r / 2f, badgeIcon.color.g / 2f, badgeIcon.color.b / 2f);
			badge.color = new Color(badge.color.r / 2f, badge.color.g / 2f, badge.color.b / 2f);
			badgeTitle.color = new Color(badgeTitle.color.r / 2f, badgeTitle.color.g / 2f, badgeTitle.color.b / 2f);
			pointsText.color = new Color(pointsText.color.r / 2f, pointsText.color.g / 2f, pointsText.color.b / 2f);
			pointsIcon.color = new Color(pointsIcon.color.r / 2f, pointsIcon.color.g / 2f, pointsIcon.color.b / 2f);

		}

		return badge;

	}

	/// <summary>
	/// Places dot index at x = 40*index - 60, so indices 0 to 3 land at -60, -20, 20 and 60,
	/// centred 155 units above the badge's middle at 0.4 scale.
	/// </summary>
	private Image createIndicator(int index, bool filled, Transform parent) {

		Image indicator = new GameObject().AddComponent<Image>();
		indicator.transform.SetParent(parent);
		indicator.name = "Indicator " + index;
		indicator.sprite = filled ? Resources.Load<Sprite>("Icons/ForceMeter/indicator_dot_filled") : Resources.Load<Sprite>("Icons/ForceMeter/indicator_dot_empty");
		indicator.SetNativeSize();
		indicator.rectTransform.anchoredPosition = new Vector2(40 * index - 60, 155f);
		indicator.rectTransform.localScale = new Vector3(0.4f, 0.4f, 1f);

		return indicator;

	}
}
