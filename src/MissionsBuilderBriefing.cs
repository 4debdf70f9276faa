/*
 * Builds a mission briefing screen and then reveals its back and continue buttons once the content
 * has animated in. displayObjectivesForMisison branches on the mission type. Replica missions lay
 * out numbered sprites that fade in one after another, and free-build character missions show a
 * translated message carrying the character's name. Other missions create one threshold bar per
 * nonzero stat; when the last bar finishes, displayBriefingBricks either shows the colour bricks
 * or goes straight to the buttons. Each path ends in ShowRestOfUI, reached through LeanTween
 * completion callbacks, while FadeInBriefing and FadeOutBriefing tween a CanvasGroup alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

public class MissionsBuilderBriefing : MonoBehaviour
{

	public List<Sprite> replicaImagesOB1;
	public List<Sprite> replicaImagesEscapePod;
	public List<Sprite> replicaImagesXWing;
	public List<Sprite> replicaImagesPirate;
	public List<Sprite> replicaImagesTie;

	/// <summary>
	/// replicaSpacing is the gap after each replica image, and replicaNumberWidth is the width of
	/// each number label; startingXForSprites uses both values to centre the row.
	/// </summary>
	private float replicaSpacing = 60f;
	private float replicaNumberWidth = 100f;

	public Text objectivesTitle;
	public Text freebuildMessageText;

	public GameObject backButton;
	public GameObject continueButton;

	public MissionsBuilderBriefingBricks briefingBricks;

	Mission mission;

	/// <summary>
	/// Counts the stat bars shown; displayBriefingBricks also reads it to decide how far down the
	/// bricks go.
	/// </summary>
	private int nBars = 0;
    /// <summary>
    /// Set only by redisplayBriefing; while it is true, ShowRestOfUI keeps the back button hidden.
    /// </summary>
    private bool redisplayingBriefing;

    public void displayObjectivesForMisison(Mission mission){

		this.mission = mission;

		// Everything optional starts hidden, so each branch below activates only what it needs.
		this.backButton.SetActive(false);
		this.continueButton.SetActive(false);
		freebuildMessageText.gameObject.SetActive(false);
		briefingBricks.gameObject.SetActive(false);

		// REPLICA MISSIONS
		if(mission.missionType == Mission.MissionTypes.Replica){

			// If missionNumber matches none of these values, no images are created and nothing in
			// this branch schedules the buttons.
			if(mission.missionNumber == (int)MissionsManager.ReplicaMissionNumbers.OB1){
				displayForReplicaSprites(replicaImagesOB1);
			}else if(mission.missionNumber == (int)MissionsManager.ReplicaMissionNumbers.EscapePod){
				displayForReplicaSprites(replicaImagesEscapePod);
			}else if(mission.missionNumber == (int)MissionsManager.ReplicaMissionNumbers.XWing){
				displayForReplicaSprites(replicaImagesXWing);
			}else if(mission.missionNumber == (int)MissionsManager.ReplicaMissionNumbers.Pirate){
				displayForReplicaSprites(replicaImagesPirate);
			}else if(mission.missionNumber == (int)MissionsManager.ReplicaMissionNumbers.Tie){
				displayForReplicaSprites(replicaImagesTie);
			}

			objectivesTitle.rectTransform.anchoredPosition = new Vector2(0f, 380f);

			return;
		}

		// CHARACTERS
		if(mission.missionType == Mission.MissionTypes.CharactersWithoutShip_FreeBuild){

			freebuildMessageText.gameObject.SetActive(true);

			// The int overload of Random.Range excludes its maximum, so the key suffix is 1, 2 or
			// 3.
			string text = LocalizationManager.Instance.Translate("MISSIONBAY/BUILDSHIP" + UnityEngine.Random.Range(1, 4));

			// The non-greedy pattern replaces each shortest "<...>" span with the name; for
			// example, "BUILD <N> NOW" with name "Ace" becomes "BUILD Ace NOW" before it is
			// upper-cased.
			text = Regex.Replace (text, "<.*?>", mission.legoCharacter.characterName);

			freebuildMessageText.text = text.ToUpper();

			this.animateContinueButton();

			return;
		}
		// check how many bars we have. size, firepower, speed, maneuver
		if(mission.firePowerThreshold != 0){
			// The counting order here differs from the drawing order below; only the total
			// matters, because it centres the row.
			nBars++;
		}
		if(mission.maneuverThreshold != 0){
			nBars++;
		}
		if(mission.speedThreshold != 0){
			nBars++;
		}
		if(mission.sizeThreshold != 0){
			nBars++;
		}

		// With no bars, the flow skips straight to the bricks, or to the buttons if no colour is
		// required.
		if(nBars <= 0){
			// no bars

			objectivesTitle.rectTransform.anchoredPosition = new Vector2(0f, 160f);

			displayBriefingBricks();

			return;
		}else if(mission.colorCriteria1 != BrickColorCategory.NoColorRequired){
			objectivesTitle.rectTransform.anchoredPosition = new Vector2(0f, 330f);
		}else{
			objectivesTitle.rectTransform.anchoredPosition = new Vector2(0f, 150f);
		}

		// display bars
		int i = 0;
		// Bars are drawn left to right as firepower, size, speed, steering; i++ gives each bar its
		// slot, and threshold divided by the max value is the level it animates to.
		if(mission.firePowerThreshold != 0){
			createPowerBar(
				"GARAGE/FIREPOWER",
				(mission.firePowerThreshold / mission.firePowerMaxValue),
				i++,
				nBars
				);
		}
		if(mission.sizeThreshold != 0){
			createPowerBar(
				"MISSIONBAY/SIZE",
				(mission.sizeThreshold / mission.sizeMaxValue),
				i++,
				nBars
				);
		}
		if(mission.speedThreshold != 0){
			createPowerBar(
				"GARAGE/SPEED",
				(mission.speedThreshold / mission.speedMaxValue),
				i++,
				nBars
				);
		}
		if(mission.maneuverThreshold != 0){
			createPowerBar(
				"GARAGE/STEERING",
				(mission.maneuverThreshold / mission.maneuverMaxValue),
				i++,
				nBars
				);
		}
	}

	/// <summary>
	/// Creates one bar, centres its slot in the row and tweens its power from the start value to
	/// |threshold|; the last bar's tween continues the briefing chain.
	/// </summary>
	void createPowerBar(string text, float threshold, int index, int total){
		PowerBar bar = PowerBar.InstantiateBar(
			ModelStatsController.NUMBER_OF_PIECES_DEFAULT, 	// totalNotches
			text, 	// Key text
			threshold,
			transform,
			PowerBar.DisplayMode.ThresholdDisplay,
			true
			);

		// Starts at 0 for a positive threshold and at 1 otherwise, matching the tween's start
		// value below.
		bar.power = threshold > 0 ? 0 : 1;
		bar.playSound = false;
		RectTransform rt = bar.gameObject.GetComponent<RectTransform>();
		rt.anchorMin = new Vector2(0.5f, 0.5f);
		rt.anchorMax = new Vector2(0.5f, 0.5f);
		rt.pivot = new Vector2(0.5f, 0.5f);

		// Slots are 1.3 bar widths apart and centred on 0; for example, width 100 with total 3
		// gives a spacing of 130 and x values of -130, 0 and 130.
		float spacingBetweenPowerBars = rt.sizeDelta.x * 1.3f;

		if(mission.colorCriteria1 != BrickColorCategory.NoColorRequired){
			// Bars go up to y 125 when colour bricks need room below, and otherwise sit at -90.
			bar.setPosition(new Vector2(index * spacingBetweenPowerBars - ((total-1) * spacingBetweenPowerBars)/2, 125f));
		}else{
			bar.setPosition(new Vector2(index * spacingBetweenPowerBars - ((total-1) * spacingBetweenPowerBars)/2, -90f));
		}

		float animDuration = 1f;
		// Bar k starts after k + 1 seconds and runs for |threshold| seconds; only the last bar's
		// completion calls displayBriefingBricks.
		if(index == total - 1){
			LeanTween.value(bar.gameObject, (v) => {
				bar.power = v;
			}, threshold > 0 ? 0 : 1, Mathf.Abs(threshold), Mathf.Abs(animDuration * threshold)).setDelay(animDuration * (index)+ 1).setOnComplete(displayBriefingBricks);
		}else{
			LeanTween.value(bar.gameObject, (v) => {
				bar.power = v;
			}, threshold > 0 ? 0 : 1, Mathf.Abs(threshold), Mathf.Abs(animDuration * threshold)).setDelay(animDuration * (index) + 1);
		}




	}

	void displayBriefingBricks(){

		if(mission.colorCriteria1 != BrickColorCategory.NoColorRequired){
			briefingBricks.displayColorObjectivesForMission(mission);

			// Bricks go to y -220 under existing bars, or to -130 when there are no bars.
			if(nBars > 0){	//move up bricks
				briefingBricks.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -220);
			}else{
				briefingBricks.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -130);
			}

		}else{
			this.ShowRestOfUI();
		}


	}

	void displayForReplicaSprites(List<Sprite> sprites){
		// Indices start at 1, so the labels read 1..n and the last call sees index == total.
		int index = 1;
		float x = startingXForSprites(sprites);
		foreach(Sprite spr in sprites){
			createReplicaObjectiveImage(spr, ref x, index++, sprites.Count);
		}
	}
		

	/// <summary>
	/// Places a number label and then its sprite at positionX, advancing positionX by the label
	/// width, the image width and replicaSpacing so that the next call continues the row.
	/// </summary>
	void createReplicaObjectiveImage(Sprite sprite, ref float positionX, int index, int total){
		
		// TEXT NUMBER
		Text t = new GameObject().AddComponent<Text>();
		t.transform.SetParent(this.transform);
		t.name = "Replica Number " + index;
		t.text = index.ToString();
		t.color = new Color(184f/255f, 229f/255f, 255f/255f, 1);
		t.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		t.fontSize = 120;
		RectTransform k = t.GetComponent<RectTransform>();
		k.localScale = Vector3.one;
		k.anchorMin = new Vector2(0.5f, 0.5f);
		k.anchorMax = new Vector2(0.5f, 0.5f);
		// The top-left pivot places the number's corner at (positionX, 180).
		k.pivot = new Vector2(0, 1);
		k.sizeDelta = new Vector2(replicaNumberWidth, replicaNumberWidth * 1.5f); 
		k.anchoredPosition = new Vector2(positionX, 180);
	
		positionX += k.sizeDelta.x;
		Image thisImage = new GameObject().AddComponent<Image>();
		thisImage.transform.SetParent(this.transform);
		thisImage.name = "Replica Image " + index;
		thisImage.sprite = sprite;
		// SetNativeSize makes sizeDelta the sprite's size, which matches the rect.width values
		// that startingXForSprites sums.
		thisImage.SetNativeSize();
		RectTransform l = thisImage.GetComponent<RectTransform>();
		l.localScale = Vector3.one;
		l.anchorMin = new Vector2(0.5f, 0.5f);
		l.anchorMax = new Vector2(0.5f, 0.5f);
		l.pivot = new Vector2(0, 0.5f);
		l.anchoredPosition = new Vector2(positionX, -80);
		positionX += replicaSpacing + l.sizeDelta.x;

		// The image starts fully transparent, and the alpha tween below fades it in.
		Color c = thisImage.color;
		c.a = 0;
		thisImage.color = c;

		// Image n fades in after 1 + n/2 seconds (1.5 s, 2 s, ...); only the last image's
		// completion schedules the buttons.
		if(index == total){
			LeanTween.alpha(l, 1, 0.5f).setDelay(1f + (index / 2f)).setOnComplete(animateContinueButton);
		}else{
			LeanTween.alpha(l, 1, 0.5f).setDelay(1f + (index / 2f));
		}

	}
		

	float startingXForSprites(List<Sprite> sprites){
		float mySize = 0;
		foreach(Sprite s in sprites){
			mySize += s.rect.width;
		}
		// This is half the full row width, negated; for example, sprites 200 and 300 wide give
		// (500 + 60 + 200) / 2, so x starts at -380.
		return -(mySize + replicaSpacing * (sprites.Count -1) + replicaNumberWidth * sprites.Count)/2;
	}
		
	/// <summary>
	/// Reactivates the screen, shows the buttons at once, re-enables continue and fades the alpha
	/// from 0 to 1 over 0.3 s; a CanvasGroup on this object is required.
	/// </summary>
	void FadeInBriefing(){
		this.gameObject.SetActive(true);
		this.ShowRestOfUI();
		continueButton.GetComponent<Button> ().interactable = true;
		LeanTween.value(this.gameObject, (x) =>{
			this.gameObject.GetComponent<CanvasGroup>().alpha = x;
		}, 0, 1, 0.3f).setEase(LeanTweenType.easeOutQuad);
	}

	public void FadeOutBriefing(){

		// Continue is disabled before the fade so it can't be pressed again, and the object is
		// deactivated only when the fade ends.
		continueButton.GetComponent<Button> ().interactable = false;
		LeanTween.value(this.gameObject, (x) =>{
			this.gameObject.GetComponent<CanvasGroup>().alpha = x;
		}, 1, 0, 0.3f).setEase(LeanTweenType.easeOutQuad).setOnComplete(()=>{
			this.gameObject.SetActive(false);
		});

	}


	public void animateContinueButton(){

		// The buttons appear 0.7 s after the call.
		LeanTween.delayedCall (0.7f, this.ShowRestOfUI);

	}

	public void ShowRestOfUI(){
		if(backButton != null){
			Animator backAnimator = backButton.GetComponent<Animator>();
			// Layer 0 is checked so that a back button left in "Pressed" comes back looking
			// "Normal"; continueButton is shown only inside the backButton null guard.
			if(backAnimator.GetCurrentAnimatorStateInfo(0).IsName("Pressed")){
				backAnimator.Play("Normal");
			}
			backButton.SetActive(!redisplayingBriefing);
			continueButton.SetActive(true);
		}
	}

    /// <summary>
    /// Reshows an existing briefing; the flag makes ShowRestOfUI keep the back button off after
    /// FadeInBriefing.
    /// </summary>
    public void redisplayBriefing(){
        this.redisplayingBriefing = true;
        this.FadeInBriefing();
        this.backButton.gameObject.SetActive(false);
    }
}
