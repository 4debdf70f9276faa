using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button showing the selected item; pressing it opens a list of the items built in code.
/// Picking one selects it, closes the list and raises itemSelected with its label; closing the
/// list raises OnDropdownClosed. Setting SelectedIndex only updates the shown label.
/// </summary>
public class DropdownButton : MonoBehaviour {

	public string[] items = new string[0];
	public Text label;
	public float itemHeight = 100f;

	public event Action<string> itemSelected;
	public event Action OnDropdownClosed;

	int selectedIndex;
	RectTransform list;

	public int SelectedIndex {
		get { return selectedIndex; }
		set {
			selectedIndex = value;
			if (label != null && selectedIndex >= 0 && selectedIndex < items.Length) {
				label.text = items[selectedIndex];
			}
		}
	}

	void Start() {
		GetComponent<Button>().onClick.AddListener(toggleList);
		SelectedIndex = selectedIndex;
	}

	public void setItems(string[] newItems) {
		items = newItems;
		closeList();
		SelectedIndex = 0;
	}

	void toggleList() {
		if (list != null) {
			closeList();
			return;
		}
		list = new GameObject().AddComponent<RectTransform>();
		list.name = "Dropdown List";
		list.SetParent(transform, false);
		for (int i = 0; i < items.Length; i++) {
			int index = i;
			Image itemImage = new GameObject().AddComponent<Image>();
			itemImage.transform.SetParent(list, false);
			itemImage.name = "Item " + i;
			itemImage.rectTransform.anchoredPosition = new Vector2(0f, -(i + 1) * itemHeight);
			itemImage.gameObject.AddComponent<Button>().onClick.AddListener(() => select(index));

			Text itemText = new GameObject().AddComponent<Text>();
			itemText.transform.SetParent(itemImage.transform, false);
			itemText.text = items[i];
			if (label != null) {
				itemText.font = label.font;
				itemText.fontSize = label.fontSize;
			}
		}
	}

	void select(int index) {
		SelectedIndex = index;
		closeList();
		if (itemSelected != null) {
			itemSelected(items[index]);
		}
	}

	void closeList() {
		if (list == null) {
			return;
		}
		Destroy(list.gameObject);
		list = null;
		if (OnDropdownClosed != null) {
			OnDropdownClosed();
		}
	}
}
