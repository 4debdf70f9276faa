/*
 * Extends Button so color-tint transitions fade the target graphic together with any graphics
 * listed on an AdditionalButtonGraphics component on the same object.
 */
using System.Collections.Generic;
using LinqTools;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AdditionalButtonGraphics : MonoBehaviour
{
	public Graphic[] additionalTargetGraphics;
}

public class MultiGraphicButton : Button
{
	protected IEnumerable<Graphic> Graphics
	{
		get
		{
			// The sequence is empty when no target graphic is set; the extra graphics are read on
			// each access, so edits take effect on the next transition.
			IEnumerable<Graphic> enumerable = ((!(targetGraphic != null)) ? Enumerable.Empty<Graphic>() : new Graphic[1] { targetGraphic });
			AdditionalButtonGraphics component = GetComponent<AdditionalButtonGraphics>();
			if (component != null && component.additionalTargetGraphics != null)
			{
				return enumerable.AsSafeEnumerable().Concat(component.additionalTargetGraphics);
			}
			return enumerable;
		}
	}

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		Color color;
		// States other than the four listed tint black.
		switch (state)
		{
		case SelectionState.Normal:
			color = colors.normalColor;
			break;
		case SelectionState.Highlighted:
			color = colors.highlightedColor;
			break;
		case SelectionState.Pressed:
			color = colors.pressedColor;
			break;
		case SelectionState.Disabled:
			color = colors.disabledColor;
			break;
		default:
			color = Color.black;
			break;
		}
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		Transition transition = base.transition;
		// Only ColorTint is handled and any other transition throws; nothing happens while the
		// object is inactive.
		if (transition == Transition.ColorTint)
		{
			ColorTween(color * base.colors.colorMultiplier, instant);
			return;
		}
		throw new System.NotSupportedException();
	}

	private void ColorTween(Color targetColor, bool instant)
	{
		foreach (Graphic graphic in Graphics)
		{
			// Fades ignore time scale and include alpha; instant transitions use zero duration.
			graphic.CrossFadeColor(targetColor, instant ? 0f : base.colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
		}
	}
}
