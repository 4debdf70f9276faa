/*
 * Builds the pilot picker. Start orders the active characters and, outside the missions log, puts
 * the R2D2 character first and unlocked. It then lays out one CharacterPickerItem per character in
 * columns that alternate between two and three items, and widens this strip to fit them. A tapped
 * character returns through legoCharacterSelected, which either stores it as the tunnel pilot and
 * closes the enclosing SelectPilot or passes it to the missions log.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class CharacterPicker : MonoBehaviour
{
	private static float sideMargins = 100f;
	private static float topMargin = 50f;
	private static float bottomMargin = 100f;

	private static float itemXSpacing = 350f;
	private static float itemYSpacing = 25f;

	public CharacterPickerItem _characterContainer;
	public List<LegoCharacter> _characters;
	public bool usedInMissionsLog;
	public MissionsLog missionsLog;

	void Start()
	{
		_characters = CharactersManager.Instance.allActiveCharacters();
		// Sorting and then reversing leaves the list in descending order of LegoCharacter's own
		// comparison.
		_characters.Sort ();
		_characters.Reverse ();

		// Outside the missions log the R2D2 character always takes slot 0. It is taken out of the
		// list if active, or fetched from CharactersManager otherwise, and unlocked so its item
		// shows as selectable.
		if (!usedInMissionsLog) {
			var tunnelFounder = _characters.Find (x => x.characterID == LegoCharacterID.R2D2);
			if (tunnelFounder != null) {
				_characters.Remove (tunnelFounder);
			} else {
				tunnelFounder = CharactersManager.Instance.characterForID (LegoCharacterID.R2D2);
			}

			tunnelFounder.unlockCharacter ();

			_characters.Insert (0, tunnelFounder);
		}
        
		// Usable height is the parent's height minus both vertical margins, e.g. 650 - 50 - 100 =
		// 500.
		float characterContainerHeight = (transform.parent.GetComponent<RectTransform>().sizeDelta.y - topMargin - bottomMargin);

		int currentColumn = 0;
		int currentItem = 0;

		float sortingCounter = 0;
		foreach (var character in _characters) {
			sortingCounter++;
			// Even columns hold two items and odd columns three.
			int itemsPerColumnLimit = currentColumn % 2 == 0 ? 2 : 3;

			float xPosition = itemXSpacing * currentColumn + sideMargins + 189;
			float yPosition = 0;

			// With a height of 500, a two-item column puts its first item at -500/2*0.33 - 50 -
			// 161 = -293.5 and its second at -250 - 50 - 25 - 161 = -486. A three-item column
			// starts at -211.
			if (itemsPerColumnLimit == 2 && currentItem == 0)
				yPosition = -characterContainerHeight / itemsPerColumnLimit * 0.33f - topMargin - itemYSpacing * currentItem - 161;
			else
				yPosition = -characterContainerHeight / itemsPerColumnLimit * currentItem - topMargin - itemYSpacing * currentItem - 161;

			CharacterPickerItem characterPickerItem = Instantiate(_characterContainer);
			characterPickerItem.transform.SetParent(transform);
			characterPickerItem.displayForLegoCharacter(character);
			characterPickerItem.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(xPosition, yPosition, 0);
			// Delays grow by 0.06 s per item, so the tenth item starts 0.6 s in and the items
			// appear one after another.
			characterPickerItem.startInAnimation (sortingCounter * 0.06f);
            
			currentItem++;
			// The column only advances when more characters follow, so currentColumn ends on the
			// last column actually used.
			if (currentItem >= itemsPerColumnLimit && sortingCounter < _characters.Count) {
				currentColumn++;
				currentItem = 0;
			}
		}

		// The width counts columns, currentColumn+1, plus both side margins. For example, 3 columns
		// give 3*350 + 200 = 1250.
		GetComponent<RectTransform>().sizeDelta = new Vector2((currentColumn+1) * itemXSpacing + sideMargins * 2, 0);
	}

	public void legoCharacterSelected(LegoCharacter legoCharacter)
	{
		// The picker item's click reaches here only for unlocked characters.
		if (!usedInMissionsLog) {
			GameStateManager.instance.tunnelCharacter = legoCharacter;
			GetComponentInParent<SelectPilot> ().hangar.CharacterSelected ();
			GetComponentInParent<SelectPilot> ().gameObject.SetActive (false);

			AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_TEST_TUNNEL_PILOT, new Dictionary<string, string>() {
				{AnalyticsManager.PARAM_PILOT_ID, legoCharacter.characterID.ToString()}
			});
		} else {
			missionsLog.selectedPilot (legoCharacter);
		}
	}
}
