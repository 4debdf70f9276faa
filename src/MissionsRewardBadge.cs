/*
 * Sets up one reward badge in three variants: blue for force points, silver for a ship part and
 * gold for a replica ship. Each setup method fills the texts and images for its variant and hides
 * the container. The animateBadge coroutine later reveals the container after a delay, fires the
 * animator trigger and plays the reward sound, so a setup method must run before the coroutine.
 */
using UnityEngine;
using System.Collections;

public class MissionsRewardBadge : MonoBehaviour {

	public GameObject container;

	public UnityEngine.UI.Text forceText;

	public UnityEngine.UI.Text partTitle;
	public UnityEngine.UI.Text forceTitle;
		
	public UnityEngine.UI.Image partImage;
	public UnityEngine.UI.Image badgeImage;
	public UnityEngine.UI.Image topImage;

	public Sprite badgeSpriteGold;
	public Sprite badgeSpriteBlue;
	public Sprite badgeSpriteSilver;

	public Sprite topSpriteGold;
	public Sprite topSpriteBlue;
	public Sprite topSpriteSilver;

	public Animator animator;

	public void setUpForPointsReward(int forcePoints)
	{
		this.forceText.text = forcePoints.ToString();

		this.forceText.gameObject.SetActive(true);
		this.forceTitle.gameObject.SetActive (true);
		this.partImage.gameObject.SetActive(false);

		this.badgeImage.sprite = badgeSpriteBlue;
		this.topImage.sprite = topSpriteBlue;
		this.partTitle.text = LocalizationManager.Instance.Translate("OTHER/FORCEPOINTS").ToUpper();
		
		container.SetActive(false);
	}

	public void setUpForPartReward(Part rewardPart)
	{
		this.forceText.gameObject.SetActive(false);
		this.forceTitle.gameObject.SetActive (false);
		this.partImage.gameObject.SetActive(true);

		this.partImage.sprite = rewardPart.bluePrintForPart();
		this.badgeImage.sprite = badgeSpriteSilver;
		this.topImage.sprite = topSpriteSilver;
			
		// The part types are distinct, so at most one title branch applies. A type not listed
		// keeps whatever title was there before.
		if (rewardPart.partType == ModelSegmentType.Core) {
			this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/COREUNLOCKED").ToUpper();
		}
		if (rewardPart.partType == ModelSegmentType.Engine) {
			this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/NEWENGINE").ToUpper();
		}
		if (rewardPart.partType == ModelSegmentType.Gun) {
			this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/NEWBLASTER").ToUpper();
		}
		if (rewardPart.partType == ModelSegmentType.Flap) {
			this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/NEWFLAP").ToUpper();
		}
		if (rewardPart.partType == ModelSegmentType.Front) {
			this.partTitle.text = "NEW FRONT";
		}
		// Left and right wings share one title.
		if (rewardPart.partType == ModelSegmentType.L_Wing || rewardPart.partType == ModelSegmentType.R_Wing) {
			this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/NEWWING").ToUpper();
		}

		container.SetActive(false);
	}

	public void setUpForReplicaReward(Mission mission)
	{
		this.forceText.gameObject.SetActive(false);
		this.forceTitle.gameObject.SetActive (false);
		this.partImage.gameObject.SetActive(true);

		this.badgeImage.sprite = badgeSpriteGold;
		this.topImage.sprite = topSpriteGold;
		this.partImage.sprite = MissionsManager.Instance.spriteForReplicaMission(mission);

		this.partTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/NEWSHIP").ToUpper();

		container.SetActive(false);

		// Resizes the image to the replica sprite's own size; the other variants keep the image's
		// existing size.
		this.partImage.SetNativeSize();
	}

	int index = 0;

	public IEnumerator animateBadge(float delay)
	{
		// Waits 1.5 s plus 1.2 s per unit of delay, so delays of 0, 1 and 2 reveal badges at 1.5,
		// 2.7 and 3.9 s.
		yield return new WaitForSeconds (1.5f + delay * 1.2f);

		this.container.SetActive(true);

		this.animator.SetTrigger("PlayAnimation");

		SoundManager.instance.playSound(SoundEvent.MISSIONSBAY_MISSION_REWARD);
	}
}
