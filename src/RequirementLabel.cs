/*
 * InstantiateLabel builds a fixed row (icon on the left, text on the right) and sets it to
 * Incompleted without a pop; after that, setState alone recolours the icon and text. The last
 * state is kept so a pop plays only when the state really changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Checklist row built in code: a state icon and a text. Completed and Correct show a tick colour,
/// Wrong a cross colour, Incompleted and Empty an open box; animate pops the icon.
/// </summary>
public class RequirementLabel : MonoBehaviour {

	public enum LabelStates {
		Completed,
		Incompleted,
		Empty,
		Wrong,
		Correct
	}

	/// <summary>
	/// Done for the tick states, wrong for Wrong (also the text colour), and a faint open colour
	/// otherwise.
	/// </summary>
	static readonly Color COLOR_DONE = new Color(90f / 255f, 1f, 90f / 255f);
	static readonly Color COLOR_WRONG = new Color(1f, 60f / 255f, 60f / 255f);
	static readonly Color COLOR_OPEN = new Color(184f / 255f, 229f / 255f, 1f, 0.5f);

	Text label;
	Image icon;
	/// <summary>
	/// Starts as Empty, so the Incompleted set at build time counts as a change, but it does not
	/// pop because animate is false.
	/// </summary>
	LabelStates state = LabelStates.Empty;

	public static RequirementLabel InstantiateLabel(string text, Transform parent) {

		RequirementLabel requirementLabel = new GameObject().AddComponent<RectTransform>().gameObject.AddComponent<RequirementLabel>();
		requirementLabel.name = "RequirementLabel";
		RectTransform rt = requirementLabel.GetComponent<RectTransform>();
		rt.SetParent(parent, false);
		rt.sizeDelta = new Vector2(400f, 100f);

		requirementLabel.icon = new GameObject().AddComponent<Image>();
		requirementLabel.icon.transform.SetParent(rt, false);
		requirementLabel.icon.name = "Icon";
		requirementLabel.icon.rectTransform.sizeDelta = new Vector2(60f, 60f);
		// The icon spans x -200 to -140 and the text -120 to 200 in the 400-wide row.
		requirementLabel.icon.rectTransform.anchoredPosition = new Vector2(-170f, 0f);

		requirementLabel.label = new GameObject().AddComponent<Text>();
		requirementLabel.label.transform.SetParent(rt, false);
		requirementLabel.label.name = "Text";
		requirementLabel.label.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		requirementLabel.label.fontSize = 40;
		requirementLabel.label.alignment = TextAnchor.MiddleLeft;
		requirementLabel.label.rectTransform.sizeDelta = new Vector2(320f, 100f);
		requirementLabel.label.rectTransform.anchoredPosition = new Vector2(40f, 0f);

		requirementLabel.setText(text);
		requirementLabel.setState(LabelStates.Incompleted, false);
		return requirementLabel;
	}

	public void setPosition(Vector2 position) {
		GetComponent<RectTransform>().anchoredPosition = position;
	}

	public void setText(string text) {
		label.text = text;
	}

	/// <summary>
	/// The pop plays only when the state changes.
	/// </summary>
	public void setState(LabelStates newState, bool animate) {
		bool changed = newState != state;
		state = newState;
		// Empty and Incompleted look the same; only the stored state tells them apart.
		icon.color = (state == LabelStates.Completed || state == LabelStates.Correct) ? COLOR_DONE : (state == LabelStates.Wrong ? COLOR_WRONG : COLOR_OPEN);
		label.color = state == LabelStates.Wrong ? COLOR_WRONG : Color.white;

		if (animate && changed) {
			// Scales the icon from 1.5 back to 1 over 0.3 seconds, easing out.
			LeanTween.value(icon.gameObject, x => {
				icon.rectTransform.localScale = new Vector3(x, x, 1f);
			}, 1.5f, 1f, 0.3f).setEase(LeanTweenType.easeOutQuad);
		}
	}
}
