/*
 * Forwards pointer down, up and click on this object to its CharacterPickerItem. A click also
 * plays the ButtonSound on the same object, even when the item ignores it as locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class CharacterPickerItemDown : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler {

	public CharacterPickerItem characterPickerItem;

	public void OnPointerDown(PointerEventData eventData)
	{
		characterPickerItem.itemSelectedDown ();
	}

	public void OnPointerUp(PointerEventData data)
	{
		characterPickerItem.itemSelectedUp ();
	}

	public void OnPointerClick(PointerEventData data)
	{
		characterPickerItem.itemSelected ();
		GetComponent<ButtonSound> ().click ();
	}
}
