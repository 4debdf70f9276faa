/*
 * Base class for components that react to the Button on the same GameObject. Awake subscribes
 * OnButtonClick, OnDestroy unsubscribes it, and RequireComponent guarantees that the Button
 * exists, so subclasses only implement OnButtonClick.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public abstract class UIButtonClick : MonoBehaviour {

	private Button button;

	private void Awake()
	{
        button = gameObject.GetComponent<Button>();
        button.onClick.AddListener(OnButtonClick);
	}

	private void OnDestroy()
	{
        if (button != null)
        {
            button.onClick.RemoveListener(OnButtonClick);
        }
	}

	protected abstract void OnButtonClick();
}
