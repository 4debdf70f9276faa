/*
 * Shows one picker cell. displayForLegoCharacter sets its sprites by lock state and leaves it
 * transparent and enlarged, then startInAnimation fades and scales it in. The press and click
 * handlers act only when the character has an unlockedAt value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPickerItem : MonoBehaviour
{
	public Image itemFrame;
	public Image itemPortrait;

	public Sprite emptyFrameSprite;
	public Sprite normalFrameSprite;
	public Sprite selectedFrameSprite;

	public CharacterPicker characterPicker;

	private LegoCharacter legoCharacter;

	public void displayForLegoCharacter(LegoCharacter legoCharacter)
	{
		this.legoCharacter = legoCharacter;
		gameObject.SetActive (true);

		// A character counts as unlocked when unlockedAt has a value. Locked ones show the empty
		// frame and no portrait.
		if (legoCharacter.unlockedAt.HasValue) {
			itemFrame.sprite = normalFrameSprite;
			itemPortrait.sprite = legoCharacter.characterSprite;
		} else {
			itemFrame.sprite = emptyFrameSprite;
			itemPortrait.enabled = false;
		}

		// Both images start fully transparent and the portrait at 1.2 scale. startInAnimation
		// tweens from these values to alpha 1 and scale 1 over 0.8 s, so this call must come
		// first.
		Color frameColor = itemFrame.color;
		frameColor.a = 0;
		itemFrame.color = frameColor;

		Color portraitColor = itemPortrait.color;
		portraitColor.a = 0;
		itemPortrait.color = portraitColor;

		itemPortrait.rectTransform.localScale = new Vector3 (1.2f, 1.2f, 1);
	}

	public void startInAnimation(float delay)
	{
		LeanTween.scale (itemPortrait.rectTransform, Vector3.one, 0.8f).setDelay (delay).setEase (LeanTweenType.easeOutElastic);
		LeanTween.alpha (itemPortrait.rectTransform, 1, 0.8f).setDelay (delay).setEase (LeanTweenType.easeOutCirc);
		LeanTween.alpha (itemFrame.rectTransform, 1, 0.8f).setDelay (delay).setEase (LeanTweenType.easeOutCirc);
	}

	public void itemSelectedDown()
	{
		if (legoCharacter.unlockedAt.HasValue) {
			itemFrame.sprite = selectedFrameSprite;
		}
	}

	public void itemSelectedUp()
	{
		if (legoCharacter.unlockedAt.HasValue) {
			itemFrame.sprite = normalFrameSprite;
		}
	}

	public void itemSelected()
	{
		// Taps on locked characters stop here and never reach
		// CharacterPicker.legoCharacterSelected.
		if (legoCharacter.unlockedAt.HasValue) {
			characterPicker.legoCharacterSelected (legoCharacter);
		}
	}
}
