/*
 * Builds a fixed tree in code (label, pieces with a glow child each, and a threshold marker) and
 * keeps no other view state, so every change of power runs refresh, which recolours all of it.
 * InstantiateBar sets the mode and threshold once and runs the first refresh; thresholdReached
 * remembers the last result, so the threshold sound plays only on later changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Segmented stat bar built in code: a label and barPieces pieces, of which round(power * pieces)
/// are lit. In ThresholdDisplay the threshold is a fraction of the bar like power; a negative
/// threshold is an upper limit at its absolute value, and NaN or zero shows no threshold.
/// </summary>
public class PowerBar : MonoBehaviour {

	/// <summary>
	/// ValueDisplay ignores any threshold and lights pieces in the plain lit colour.
	/// </summary>
	public enum DisplayMode {
		ValueDisplay,
		ThresholdDisplay
	}

	public enum RelatedTo {
		SPEED,
		STEERING,
		FIREPOWER,
		SIZE
	}

	/// <summary>
	/// A class so the inspector can set useGlow; glows light only under lit pieces.
	/// </summary>
	[Serializable]
	public class Glow {
		public bool useGlow;
	}

	/// <summary>
	/// Pieces sit in the bottom PIECE_HEIGHT of the bar, and the label fills the rest above them.
	/// </summary>
	const float BAR_WIDTH = 100f;
	const float BAR_HEIGHT = 80f;
	const float PIECE_HEIGHT = 20f;

	static readonly Color COLOR_LIT = new Color(13f / 255f, 180f / 255f, 1f);
	static readonly Color COLOR_UNLIT = new Color(13f / 255f, 180f / 255f, 1f, 0.2f);
	static readonly Color COLOR_REQUIRED = new Color(1f, 140f / 255f, 0f, 0.35f);
	static readonly Color COLOR_OK = new Color(90f / 255f, 1f, 90f / 255f);
	static readonly Color COLOR_NOT_OK = new Color(1f, 140f / 255f, 0f);

	public bool playSound = true;
	public Glow glow = new Glow();

	DisplayMode displayMode;
	float? threshold;
	Image[] pieces;
	Image[] glows;
	Image thresholdMarker;
	float _power;
	/// <summary>
	/// Null until the first refresh, so building the bar never plays a sound.
	/// </summary>
	bool? thresholdReached;

	/// <summary>
	/// Each set redraws at once; values outside 0..1 are clamped only when drawn.
	/// </summary>
	public float power {
		get { return _power; }
		set {
			_power = value;
			refresh();
		}
	}

	public static PowerBar InstantiateBar(int barPieces, string barText, float? lockThreshold, Transform parentTransform, DisplayMode powerBarDisplayMode, bool centerText) {

		PowerBar bar = new GameObject().AddComponent<RectTransform>().gameObject.AddComponent<PowerBar>();
		bar.name = "PowerBar " + barText;
		RectTransform rt = bar.GetComponent<RectTransform>();
		rt.SetParent(parentTransform, false);
		rt.sizeDelta = new Vector2(BAR_WIDTH, BAR_HEIGHT);

		bar.displayMode = powerBarDisplayMode;
		bar.threshold = lockThreshold;

		Text label = new GameObject().AddComponent<Text>();
		label.transform.SetParent(rt, false);
		label.name = "Label";
		// An empty text is shown as it is, without a localisation lookup.
		label.text = barText.Length > 0 ? LocalizationManager.Instance.Translate(barText) : barText;
		label.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		label.fontSize = 28;
		label.alignment = centerText ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
		label.rectTransform.sizeDelta = new Vector2(BAR_WIDTH, BAR_HEIGHT - PIECE_HEIGHT);
		label.rectTransform.anchoredPosition = new Vector2(0f, PIECE_HEIGHT / 2f);

		float pieceWidth = BAR_WIDTH / barPieces;
		bar.pieces = new Image[barPieces];
		bar.glows = new Image[barPieces];
		for (int i = 0; i < barPieces; i++) {
			Image piece = new GameObject().AddComponent<Image>();
			piece.transform.SetParent(rt, false);
			piece.name = "Piece " + i;
			piece.rectTransform.sizeDelta = new Vector2(pieceWidth * 0.8f, PIECE_HEIGHT);
			// Centres run left to right from the bar's middle; with 10 pieces the widths are 10,
			// so piece 0 sits at x -45 and is 8 wide.
			piece.rectTransform.anchoredPosition = new Vector2((i + 0.5f) * pieceWidth - BAR_WIDTH / 2f, -(BAR_HEIGHT - PIECE_HEIGHT) / 2f);
			bar.pieces[i] = piece;

			Image pieceGlow = new GameObject().AddComponent<Image>();
			pieceGlow.transform.SetParent(piece.transform, false);
			pieceGlow.name = "Glow";
			pieceGlow.rectTransform.sizeDelta = new Vector2(pieceWidth, PIECE_HEIGHT * 1.5f);
			bar.glows[i] = pieceGlow;
		}

		bar.thresholdMarker = new GameObject().AddComponent<Image>();
		bar.thresholdMarker.transform.SetParent(rt, false);
		bar.thresholdMarker.name = "Threshold";
		bar.thresholdMarker.rectTransform.sizeDelta = new Vector2(3f, PIECE_HEIGHT * 1.5f);
		bar.thresholdMarker.color = COLOR_NOT_OK;

		bar.refresh();
		return bar;
	}

	public void setPosition(Vector2 position) {
		GetComponent<RectTransform>().anchoredPosition = position;
	}

	/// <summary>
	/// A threshold counts only in ThresholdDisplay and when it is set, not NaN and not zero.
	/// </summary>
	bool hasThreshold {
		get { return displayMode == DisplayMode.ThresholdDisplay && threshold.HasValue && !float.IsNaN(threshold.Value) && threshold.Value != 0f; }
	}

	void refresh() {
		if (pieces == null) {
			return;
		}

		// With 10 pieces, power 0.46 and threshold 0.7: lit is round(4.6) = 5 and required is 7,
		// so reached is false; pieces 0 to 4 turn the not-ok colour, 5 and 6 show as still
		// required, 7 to 9 stay unlit.
		int lit = Mathf.RoundToInt(Mathf.Clamp01(_power) * pieces.Length);
		int required = hasThreshold ? Mathf.RoundToInt(Mathf.Clamp01(Mathf.Abs(threshold.Value)) * pieces.Length) : 0;
		// A positive threshold is met at or above required; a negative one, such as -0.3 (required
		// 3), only at or below it.
		bool reached = !hasThreshold || (threshold.Value > 0f ? lit >= required : lit <= required);

		Color litColor = hasThreshold ? (reached ? COLOR_OK : COLOR_NOT_OK) : COLOR_LIT;
		for (int i = 0; i < pieces.Length; i++) {
			// Unlit pieces below a minimum show what is still missing.
			pieces[i].color = i < lit ? litColor : (i < required && threshold.Value > 0f ? COLOR_REQUIRED : COLOR_UNLIT);
			glows[i].gameObject.SetActive(glow.useGlow && i < lit);
			glows[i].color = litColor;
		}

		thresholdMarker.gameObject.SetActive(hasThreshold);
		// The marker sits on the edge after the last required piece: 7 of 10 gives x = 70 - 50 =
		// 20.
		thresholdMarker.rectTransform.anchoredPosition = new Vector2(required * BAR_WIDTH / pieces.Length - BAR_WIDTH / 2f, -(BAR_HEIGHT - PIECE_HEIGHT) / 2f);
		thresholdMarker.color = reached ? COLOR_OK : COLOR_NOT_OK;

		// A sound marks each change between below and at the threshold.
		if (hasThreshold && thresholdReached.HasValue && thresholdReached.Value != reached && playSound && SoundManager.instance != null) {
			SoundManager.instance.playSound(reached ? SoundEvent.MISSIONSBAY_STAT_OK : SoundEvent.MISSIONSBAY_STAT_NOT_OK);
		}
		// Stored even when no sound plays, so only a later change makes a sound.
		thresholdReached = reached;
	}
}
