/*
 * Each frame, a flat, indented column of buttons is rebuilt to mirror the connector tree under the
 * root segment. A depth-first walk keeps a running count that indexes a pooled button list. The
 * pool grows as needed, and afterwards any surplus buttons are destroyed. Each button either
 * detaches the segment on its connector or connects or loads a next segment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LinqTools;

public class ModelSegmentDebugMenu : MonoBehaviour
{
	public bool rootOnly = false;
	public ModelSegment segment;
	public Button buttonPrefab;
	public bool random = true;
	public int indentation = 64;

	private readonly List<Button> buttons = new List<Button>();

	void Update()
	{
		UpdateButtons();
	}

	void UpdateButtons()
	{
		var buttonCount = 0;

		// With no prefab the count stays 0, so ClearButtons destroys every pooled button.
		if(buttonPrefab != null)
			UpdateButtons(segment.transform, ref buttonCount, null, null);

		ClearButtons(buttonCount);
	}

	void UpdateButtons(Transform connector, ref int count, ModelSegment parentSegment, Button parentButton)
	{
		// The count is both this button's 1-based pool index and, after recursion, the total used.
		++count;
		EnsureButtons(count);

		var subSegment = connector.GetComponent<ModelSegment>();
		var button = buttons[count - 1];

		button.GetComponentInChildren<Text>().text = connector.name + (subSegment != null && subSegment.Model.Value != null ? " : " + subSegment.Model.Value.name : string.Empty);
		// X is one indentation step past the parent button (0 for the root). Y sits just below the
		// previous button in walk order: a previous button at y -30 with height 30 gives -60.
		button.transform.localPosition = new Vector3(parentButton == null ? 0.0f : parentButton.transform.localPosition.x + this.indentation, count <= 1 ? 0.0f : buttons[count - 2].transform.localPosition.y - buttons[count - 2].GetComponent<RectTransform>().rect.height, 0.0f);

		// Buttons are reused every frame, so old handlers must be dropped or clicks would run once
		// per past frame.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() =>
		{
			if (subSegment != null && subSegment.Parent.Value != null && this.random)
			{
				parentSegment.DisconnectSegment(parentSegment.Connectors.FirstOrDefault(x => x.GetComponentInChildren<ModelSegment>() == subSegment));
				return;
			}

			if (parentSegment != null)
				parentSegment.ConnectNextSegment(connector, parentSegment.prefabAssetPath, false, random);
			else if (segment != null)
				segment.LoadNextModel(segment.prefabAssetPath, false, random);
		});

		if (subSegment != null && subSegment.Connectors != null)
		{
			foreach (var subConnector in subSegment.Connectors)
			{
				// With rootOnly set, no children are visited and only the root's button remains.
				if (subConnector != null && !this.rootOnly)
					UpdateButtons(subConnector, ref count, subSegment, button);
			}
		}
	}

	void EnsureButtons(int count)
	{
		if(buttonPrefab != null)
		{
			while(buttons.Count < count)
			{
				var newButton = Instantiate(buttonPrefab);
				newButton.gameObject.SetActive(true);
				buttons.Add(newButton);
				newButton.transform.SetParent(transform, false);
			}
		}
	}

	/// <summary>
	/// Buttons are destroyed from the end so the indices below the count stay intact.
	/// </summary>
	void ClearButtons(int count)
	{
		while(buttons.Count > count)
		{
			var index = buttons.Count - 1;
			var button = buttons[index];
			buttons.RemoveAt(index);
			Destroy(button.gameObject);
		}
	}
}
