using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 18: the garage lists the saved ships (a page and a 3D preview each), shows the selected one's stats,
// deletes one (by the dialog or by holding the force button, after which the dialog still opens) and selects one for
// the hangar.
[Collection("Engine")]
public class GarageTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	const string XWING = "{\"Core\":{\"Model\":\"XW_Core\",\"Connectors\":{\"Connector_L_Wing\":{\"Model\":\"XW_L_Wing\",\"Connectors\":{}}}}}";
	const string TIE = "{\"Core\":{\"Model\":\"Tie_Core\",\"Connectors\":{}}}";

	static GarageHUD MakeGarage()
	{
		if (Camera.main == null) new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		var hud = new GameObject("HUD").AddComponent<GarageHUD>();
		hud.gameObject.AddComponent<CanvasGroup>();
		var delete = new GameObject("DeleteHUD").AddComponent<GarageDeleteHUD>();
		delete.gameObject.AddComponent<CanvasGroup>();
		delete.main = hud;
		delete.gameObject.SetActive(false); // shown by the delete button
		hud._deleteHud = delete;
		var bars = BuilderScene.Rect("Bars", Vector2.one);
		hud._speedBar = PowerBar.InstantiateBar(10, "", null, bars, PowerBar.DisplayMode.ValueDisplay, false);
		hud._maneuverBar = PowerBar.InstantiateBar(10, "", null, bars, PowerBar.DisplayMode.ValueDisplay, false);
		hud._firePowerBar = PowerBar.InstantiateBar(10, "", null, bars, PowerBar.DisplayMode.ValueDisplay, false);
		hud._sizeBar = PowerBar.InstantiateBar(10, "", null, bars, PowerBar.DisplayMode.ValueDisplay, false);
		ScrollRect scroll;
		hud._snapScrollList = BuilderScene.SnapList(out scroll);
		hud._scrollRect = scroll;
		hud._shipContainer = scroll.content.gameObject.AddComponent<GarageShipContainer>();
		hud._shipContainer.mainHud = hud;
		var page = BuilderScene.Rect("Page", Vector2.one);
		page.gameObject.AddComponent<Image>();
		page.gameObject.AddComponent<Button>();
		hud._shipContainer.shipContainerPrefab = page.gameObject;
		// The 3D row: its first child is the pose the previews copy, not a ship.
		var row = new GameObject("Ships");
		var pose = new GameObject("Pose");
		pose.transform.SetParent(row.transform, false);
		pose.transform.rotation = Quaternion.Euler(10f, 30f, 5f);
		hud._ship3DContainer = row.AddComponent<Garage3DShipContainer>();
		hud._ship3DContainer.obj = new GameObject("Ship template");
		hud._ship3DContainer.m_fadeMaterial = new Material((Shader)null);
		hud._ship3DContainer.m_glowMaterial = new Material((Shader)null);
		hud._shipsContainer = row;
		hud._deleteButton = BuilderScene.Button("Delete", BuilderScene.Rect("Delete holder", Vector2.one));
		hud._leftArrow = BuilderScene.Button("Left");
		hud._rightArrow = BuilderScene.Button("Right");
		return hud;
	}

	[Fact]
	public void SavedShipsAreListedDeletedAndSelected()
	{
		var ships = GameStateManager.instance.specificationsManager;
		ships.addUserModelSpecification(ModelSpecification.FromJson(XWING));
		ships.addUserModelSpecification(ModelSpecification.FromJson(TIE));
		ships.addUserModelSpecification(ModelSpecification.FromJson(XWING));
		ships.currentShip = ships.userModelSpecifications[1];

		var hud = MakeGarage();
		EngineHost.Run(10);

		Assert.Equal(3, hud._shipContainer.transform.childCount);
		Assert.Equal(new[] { "Tie_Core", "XW_Core" }, hud._ship3DContainer.ships.Select(x => x.GetComponent<ModelSegment>().CurrentPrefab).Distinct().OrderBy(x => x).ToArray());
		Assert.Equal(1, hud._snapScrollList.CurrentItemIndex.Value);
		// Tie_Core alone: firepower 0, maneuver 1, speed 1, size 4, over 20.
		Assert.Equal(0.05f, hud._speedBar.power, 3);
		Assert.Equal(0f, hud._firePowerBar.power, 3);
		Assert.True(hud._leftArrow.gameObject.activeSelf && hud._rightArrow.gameObject.activeSelf);

		hud.RightClicked();
		EngineHost.Run(120);
		Assert.Equal(2, hud._snapScrollList.CurrentItemIndex.Value);
		// XW_Core + XW_L_Wing: maneuver 1 + 2.
		Assert.Equal(0.15f, hud._maneuverBar.power, 3);
		Assert.False(hud._rightArrow.gameObject.activeSelf);

		hud.DeleteClicked();
		Assert.Equal(2, hud._deleteHud.indexToRemove);
		EngineHost.Run(30);
		Assert.Equal(1f, hud._deleteHud.GetComponent<CanvasGroup>().alpha);
		hud._deleteHud.Delete(true, ships.userModelSpecifications[1]);
		EngineHost.Run(60);
		Assert.Equal(2, ships.userModelSpecifications.Count);
		Assert.Equal(2, hud._ship3DContainer.ships.Count);
		Assert.Equal(1, hud._snapScrollList.CurrentItemIndex.Value);
		Assert.False(hud._deleteHud.gameObject.activeSelf);
		Assert.Equal(2, new StoredSpecificationsManager().userModelSpecifications.Count);

		// Tapping the centred page takes that ship to the hangar.
		hud._shipContainer.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
		Assert.Same(ships.userModelSpecifications[1], ships.currentShip);
		Assert.True(GameStateManager.instance.IsCurrentlyLoading);
	}

	[Fact]
	public void HoldingTheForceButtonBreaksUpAndDeletesTheCentredShip()
	{
		var ships = GameStateManager.instance.specificationsManager;
		foreach (var json in new[] { XWING, TIE, XWING })
			ships.addUserModelSpecification(ModelSpecification.FromJson(json));
		ships.currentShip = ships.userModelSpecifications[1];
		var tie = ships.currentShip;
		var hud = MakeGarage();
		var camera = Camera.main;
		var delete = hud.gameObject.AddComponent<GarageForceDelete>();
		delete.m_garageHUD = hud;
		delete.m_shakeTransform = new GameObject("Shake").transform;
		delete.m_forceController = BuilderScene.ForceWithoutConnectors(camera);
		delete.m_forceDeleteButton = BuilderScene.Button("Force delete");
		delete.m_forceDeleteButton.gameObject.AddComponent<Animator>();
		delete.m_shipContainer = hud._shipsContainer.transform;
		delete.m_shipList = hud._snapScrollList;
		EngineHost.Run(10);
		Assert.Equal(1, hud._snapScrollList.CurrentItemIndex.Value);

		BuilderScene.Press(delete.m_forceDeleteButton, true);
		Assert.True(EngineHost.RunUntil(() => delete.m_forceController.fakePower.Value >= 1f, 600));
		Assert.False(hud._ship3DContainer.ships[1].activeSelf);
		// A copy of the hidden ship breaks into its bricks, each on its own body, pushed outward.
		var pieces = UnityEngine.Object.FindObjectsOfType<ConstantForce>();
		Assert.Equal(hud._ship3DContainer.ships[1].GetComponentsInChildren<MeshFilter>(true).Length, pieces.Length);
		EngineHost.Run(30);
		Assert.All(pieces, x => Assert.True(x.GetComponent<Rigidbody>() != null && x.force.magnitude > 0f));
		BuilderScene.Press(delete.m_forceDeleteButton, false);
		Assert.True(EngineHost.RunUntil(() => ships.userModelSpecifications.Count == 2, 300));
		Assert.DoesNotContain(tie, ships.userModelSpecifications);
		Assert.Same(ships.userModelSpecifications[0], ships.currentShip);
		EngineHost.Run(60);
		Assert.Equal(2, hud._ship3DContainer.ships.Count);
		Assert.Same(hud._shipContainer.transform.GetChild(0), hud._snapScrollList.CurrentItemTransform.Value); // the first ship centred
		Assert.Equal(2, new StoredSpecificationsManager().userModelSpecifications.Count);
		// The delete button still opens its dialog; cancel closes it.
		hud.DeleteClicked();
		EngineHost.Run(30);
		Assert.True(hud._deleteHud.gameObject.activeSelf);
		Assert.Equal(1f, hud._deleteHud.GetComponent<CanvasGroup>().alpha);
		hud._deleteHud.Hide();
		EngineHost.Run(30);
		Assert.False(hud._deleteHud.gameObject.activeSelf);

		// The player swipes to the other ship and taps it: it goes to the hangar. (A tap before any swipe finds the
		// list's index stale: SnapScrollList keeps the index its centred page had among the old pages, as in the engine.)
		var list = hud._snapScrollList.gameObject;
		var pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(-100f, 0f) };
		ExecuteEvents.Execute<IPointerDownHandler>(list, pointer, (h, d) => h.OnPointerDown((PointerEventData)d));
		ExecuteEvents.Execute<IBeginDragHandler>(list, pointer, (h, d) => h.OnBeginDrag((PointerEventData)d));
		CoreScene.Drag(list, pointer, 13);
		ExecuteEvents.Execute<IEndDragHandler>(list, pointer, (h, d) => h.OnEndDrag((PointerEventData)d));
		EngineHost.Run(150); // the list settles on it
		Assert.Equal(1, hud._snapScrollList.CurrentItemIndex.Value);
		hud._shipContainer.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
		Assert.Same(ships.userModelSpecifications[1], ships.currentShip);
		Assert.True(GameStateManager.instance.IsCurrentlyLoading);
	}
}
