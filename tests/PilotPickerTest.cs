/*
 * The first test starts the hangar on its own data path, drops the cached character and mission
 * managers so they load from it, sets the first-run flags and a stored ship, and unlocks Rey
 * before opening. It then backs out of the pilot screen and back in, checks the list order and
 * each item's look, taps a locked and then an unlocked pilot, and follows the analytics event and
 * the scene change. The second test sorts bare characters with no scene at all.
 */
using System.Linq;
using Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Job 21: the hangar's pilot picker lists the characters that have missions, R2D2 first and always unlocked; a locked
// pilot refuses the tap, an unlocked one becomes the tunnel's pilot and the ship leaves for the tunnel.
[Collection("Engine")]
public class PilotPickerTest : System.IDisposable
{
	public void Dispose() { TunnelScene.Clean(); }

	[Fact]
	public void APickedPilotIsHandedToTheTunnel()
	{
		var s = HangarScene.Begin(TunnelScene.DataPath = CoreScene.NewDataPath("pilot-picker-test"));
		CoreScene.Forget(typeof(CharactersManager), typeof(MissionsManager));
		s.game.setDroidAssebled(true);
		s.game.setCreatedShip(true);
		s.game.setVisitTunnelTest(true);
		s.game.setVisitMissionBay(true);
		s.game.specificationsManager.addUserModelSpecification(ModelSpecification.FromJson(HangarScene.SHIP));
		var rey = CharactersManager.Instance.characterForID(LegoCharacterID.Rey);
		CharactersManager.Instance.unlockCharacter(rey);
		s.Open();
		var picker = s.picker;
		// Events recorded before this point are skipped below, so only the pick's own event is
		// matched.
		int events = Flurry.Events.Count;

		// Back out of the pilot screen once, to the ship's buttons, and open it again.
		s.hangar.TunnelClicked();
		EngineHost.Run(60);
		Assert.False(s.hangar._shipUIButtons[0].activeSelf);
		s.selectPilot.Hide();
		// Hide gives back the ship buttons at once, while the picker itself goes inactive only
		// some frames later.
		Assert.True(s.hangar._shipUIButtons[0].activeSelf);
		Assert.True(EngineHost.RunUntil(() => !s.selectPilot.gameObject.activeSelf, 60));
		s.hangar.TunnelClicked();
		EngineHost.Run(60);
		Assert.Equal(1f, s.selectPilot.GetComponent<CanvasGroup>().alpha, 2);
		var active = CharactersManager.Instance.allActiveCharacters();
		Assert.Contains(rey, active);
		Assert.Equal(LegoCharacterID.R2D2, picker._characters[0].characterID);
		Assert.Equal(rey, picker._characters[1]);
		// R2D2 is added when no active character is R2D2: with five active and none of them R2D2,
		// the list has six entries.
		Assert.Equal(active.Count + (active.Any(c => c.characterID == LegoCharacterID.R2D2) ? 0 : 1), picker._characters.Count);
		var items = picker.GetComponentsInChildren<CharacterPickerItem>();
		Assert.Equal(picker._characters.Count, items.Length);
		Assert.Equal("normal", items[1].itemFrame.sprite.name);
		Assert.Equal("empty", items[2].itemFrame.sprite.name);
		// The third entry is a locked pilot: empty frame and no portrait.
		Assert.False(items[2].itemPortrait.enabled);
		Assert.Equal(1f, items[1].itemPortrait.color.a, 2);

		items[2].GetComponent<CharacterPickerItemDown>().OnPointerClick(new PointerEventData(EventSystem.current));
		// Tapping a locked pilot picks no one and keeps the picker open.
		Assert.Null(s.game.tunnelCharacter);
		Assert.True(s.selectPilot.gameObject.activeSelf);
		var pick = items[1].GetComponent<CharacterPickerItemDown>();
		pick.OnPointerDown(new PointerEventData(EventSystem.current));
		// Pressing alone swaps the frame to selected; the pick itself happens on the click.
		Assert.Equal("selected", items[1].itemFrame.sprite.name);
		pick.OnPointerUp(new PointerEventData(EventSystem.current));
		pick.OnPointerClick(new PointerEventData(EventSystem.current));
		Assert.Same(rey, s.game.tunnelCharacter);
		Assert.False(s.selectPilot.gameObject.activeSelf);
		var pilotEvent = Flurry.Events.Skip(events).Single(e => e.Name == AnalyticsManager.EVENT_TEST_TUNNEL_PILOT);
		Assert.Equal("Rey", pilotEvent.Parameters[AnalyticsManager.PARAM_PILOT_ID]);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Tunnel" && !s.game.IsCurrentlyLoading, 600));
	}

	[Fact]
	public void LockedPilotsComeLastAndTheLatestUnlockedBeforeThem()
	{
		EngineHost.Reset();
		var older = new LegoCharacter(LegoCharacterID.Finn, "", "", "", "Good");
		var newer = new LegoCharacter(LegoCharacterID.Rey, "", "", "", "Good");
		var locked = new LegoCharacter(LegoCharacterID.Jawa, "", "", "", "Scum");
		older.unlockCharacterAt(new System.DateTime(2016, 1, 2));
		newer.unlockCharacterAt(new System.DateTime(2016, 1, 5));
		// A second, earlier unlock does not replace the time already held, as the last assert
		// shows.
		newer.unlockCharacterAt(new System.DateTime(2016, 1, 1));
		var list = new System.Collections.Generic.List<LegoCharacter> { locked, older, newer };
		list.Sort();
		// Reversed, the order is the character unlocked first, then the one unlocked later, then
		// the locked one.
		list.Reverse();
		Assert.Equal(new[] { older, newer, locked }, list);
		Assert.Equal(new System.DateTime(2016, 1, 5), newer.unlockedAt);
	}
}
