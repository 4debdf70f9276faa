using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes a Text to its content: fitTextOnLine shrinks the font until the text fits its width on
/// one line, resizeParentToText makes the parent as tall as the wrapped text.
/// </summary>
[RequireComponent(typeof(Text))]
public class FitText : MonoBehaviour {

	public int minFontSize = 10;
	public float padding = 0f;

	public void fitTextOnLine() {
		Text text = GetComponent<Text>();
		text.horizontalOverflow = HorizontalWrapMode.Overflow;
		while (text.fontSize > minFontSize && text.preferredWidth > text.rectTransform.rect.width) {
			text.fontSize--;
		}
	}

	public void resizeParentToText() {
		Text text = GetComponent<Text>();
		RectTransform parent = text.rectTransform.parent as RectTransform;
		if (parent != null) {
			parent.sizeDelta = new Vector2(parent.sizeDelta.x, text.preferredHeight + padding);
		}
	}
}
