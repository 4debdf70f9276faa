/*
 * Drives a Unity color-scheme editor through UniRx streams. It keeps three reactive collections: a
 * working scheme of (material name, color) pairs, a set of selected part names, and a map from
 * part name to the material names saved for it. Start runs the Prepare steps in a fixed order.
 * PrepareSerialization mirrors the map into a private config, a JSON panel and the core previews.
 * The other steps bind palette swatches, the material list, the part buttons and the part rows to
 * those collections. Every subscription is tied to this component or to a spawned UI object, so it
 * ends when that object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UniRx;
using UniRx.Triggers;
using System;
using LinqTools;
using MoreLinq;
using System.Text.RegularExpressions;
using ColorMine.ColorSpaces;

using static UniRx.Observable;

public class ColorSchemeEditor : MonoBehaviour
{
	/// <summary>
	/// Each selection value is held back one frame and then 0.2 seconds before its palette is
	/// extracted.
	/// </summary>
	private const int SELECTION_THROTTLE_FRAMES = 1;
	private const float SELECTION_THROTTLE_SECONDS = 0.2f;
	private const int SCHEME_THROTTLE_FRAMES = 1;
	private const int PARTS_THROTTLE_FRAMES = 1;
	private const int CONFIG_THROTTLE_FRAMES = 1;

	/// <summary>
	/// These match runs of underscores at the start or end of a core prefab name so the name can be
	/// trimmed before it is used as a part prefix.
	/// </summary>
	private static readonly Regex REGEX_STRIP_INITIAL_UNDERSCORE = new Regex("^_*");
	private static readonly Regex REGEX_STRIP_TRAILING_UNDERSCORE = new Regex("_*$");

	/// <summary>
	/// Tells how much of a button's group of parts is in the current selection;
	/// GetPartsSelectionState computes it and the part buttons use it to set their tint and text
	/// color.
	/// </summary>
	private enum PartsSelectionState
	{
		Unselected = 0,
		Selected = 1,
		Partial = 2,
	}

	/// <summary>
	/// Its map is copied into the working config once at startup and is not written back.
	/// </summary>
	public ColorSchemeConfig m_savedConfig;

	/// <summary>
	/// Ordered working scheme; the swatch row shows it in this order, and the up/down buttons and
	/// SelectMaterials change it.
	/// </summary>
	private readonly ReactiveCollection<Tuple<string, Color>> m_schemeMaterials = new ReactiveCollection<Tuple<string, Color>>();
	/// <summary>
	/// Holds every candidate material found across all prefabs; it is filled once and also used to
	/// look up a material's color by name.
	/// </summary>
	private readonly ReactiveCollection<Tuple<string, Color>> m_allMaterials = new ReactiveCollection<Tuple<string, Color>>();
	/// <summary>
	/// Holds the selected part (prefab) names; TogglePartsSelection adds only names that are not
	/// already present.
	/// </summary>
	private readonly ReactiveCollection<string> m_selectedParts = new ReactiveCollection<string>();

	private IDisposable m_currentConfigSubscription;
	/// <summary>
	/// Private ScriptableObject that receives every change to the part map; it is created in
	/// PrepareSerialization.
	/// </summary>
	private ColorSchemeConfig m_currentConfig;

	/// <summary>
	/// Source of truth for part to material names; Apply removes a part's old tuple before adding
	/// the new one.
	/// </summary>
	private readonly ReactiveCollection<Tuple<string, string[]>> m_materialsForParts = new ReactiveCollection<Tuple<string, string[]>>();

	private IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, Color>>> m_schemeMaterialsRO;
	private IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, Color>>> m_allMaterialsRO;
	private ReadOnlyCollection<Tuple<string, ModelSegmentType>> m_parts;
	private IReadOnlyReactiveProperty<ReadOnlyCollection<string>> m_selectedPartsRO;
	private IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, string[]>>> m_selectedPartMaterials;
	private IReadOnlyReactiveProperty<IDictionary<string, string[]>> m_materialsForPartsRO;

	/// <summary>
	/// Each lazy property builds its wrapper on first use and caches it, so every subscriber shares
	/// one stream.
	/// </summary>
	public IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, Color>>> SchemeMaterials => m_schemeMaterialsRO ?? (m_schemeMaterialsRO = m_schemeMaterials.AsReadOnlyCollectionProperty());
	public IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, Color>>> AllMaterials => m_allMaterialsRO ?? (m_allMaterialsRO = m_allMaterials.AsReadOnlyCollectionProperty());
	/// <summary>
	/// Pairs every prefab name of every ModelSegmentType with its type, sorted by name; it is
	/// computed on first access and cached, so later prefab list changes are not seen.
	/// </summary>
	public ReadOnlyCollection<Tuple<string, ModelSegmentType>> AllParts => m_parts ?? (m_parts = Enum.GetValues(typeof(ModelSegmentType)).Cast<ModelSegmentType>().SelectMany(x => m_modelRoot.ListPrefabs(x, true, true).Select(y => Tuple.Create(y, x))).OrderBy(x => x.Item1).ToList().AsReadOnly());
	public IReadOnlyReactiveProperty<ReadOnlyCollection<string>> SelectedParts => m_selectedPartsRO ?? (m_selectedPartsRO = m_selectedParts.AsReadOnlyCollectionProperty());
	/// <summary>
	/// Recomputed whenever the selection or the map changes; it keeps only selected parts that have
	/// a non-empty material array, in dictionary enumeration order.
	/// </summary>
	public IReadOnlyReactiveProperty<ReadOnlyCollection<Tuple<string, string[]>>> SelectedPartMaterials => m_selectedPartMaterials ?? (m_selectedPartMaterials = CombineLatest(SelectedParts, MaterialsForParts, (parts, materials) => materials.Where(x => parts.Contains(x.Key) && x.Value != null && x.Value.Length > 0).Select(x => Tuple.Create(x.Key, x.Value)).ToList().AsReadOnly()).ToReadOnlyReactiveProperty());
	/// <summary>
	/// When a part name appears in more than one tuple, the first one wins, e.g.
	/// [("A",[x]),("A",[y])] gives {"A":[x]}.
	/// </summary>
	public IReadOnlyReactiveProperty<IDictionary<string, string[]>> MaterialsForParts => m_materialsForPartsRO ?? (m_materialsForPartsRO = m_materialsForParts.AsReadOnlyCollectionProperty().Select(x => x.GroupBy(k => k.Item1).Select(y => y.First()).ToDictionary(k => k.Item1, v => v.Item2)).ToReadOnlyReactiveProperty());

	public CoreSelectionTransition m_coreSelection;

	public PaintingModeController m_paintingController;

	public BlueprintPicker m_blueprintPicker;
	public LowPassRectTweener m_tweener;

	public ModelSegment m_modelRoot;

	public CurrentConfigurationView[] m_currentConfigurationViews;
	public SchemeEditorView m_schemeEditorView;
	public PartColoringView m_partColoringView;
	public JsonEditView m_jsonEditView;
	public Button m_buttonEditJson;
	public Button m_buttonSaveConfig;

	void Start()
	{
		StartReactive();
	}

	/// <summary>
	/// Without recursion it finds the nearest connector at or above t and returns the renderers
	/// under t whose nearest connector ancestor is that same one, so renderers of nested connectors
	/// are excluded. With recursion it does this for each attached connector (the parent connector
	/// plus Connectors) that is t or lies below it.
	/// </summary>
	MeshRenderer[] PickMeshRenderers(Transform t, bool recurse = false)
	{
		if (recurse)
		{
			return new[] { m_modelRoot.ParentConnector.Value }.Concat(m_modelRoot.Connectors).Where(x => x == t || x.GetAncestors().Contains(t)).Where(x => ModelSegment.IsAttached(x)).SelectMany(x => PickMeshRenderers(x)).ToArray();
		}

		var parentConnector = new[] { t }.Concat(t.GetAncestors()).Where(x => m_modelRoot.Connectors.Contains(x)).FirstOrDefault();

		return t.GetComponentsInChildren<MeshRenderer>().Where(x => parentConnector == x.transform.GetAncestors().Where(y => m_modelRoot.Connectors.Contains(y)).FirstOrDefault()).ToArray();
	}

	/// <summary>
	/// Subclasses may override any step. PrepareSerialization runs first so that the working config
	/// exists and the saved map is loaded before the later steps subscribe to MaterialsForParts.
	/// </summary>
	protected virtual void StartReactive()
	{
		PrepareVisibility();
		PrepareSerialization();
		PrepareColorSchemeEditor();
		PrepareExtraction();
		PreparePartColoring();
	}

	protected virtual void PrepareVisibility()
	{
		// The tweener is fully on while any one of the three flags is true and fully off only when
		// all three are false.
		Observable
			.CombineLatest(
				m_blueprintPicker.Visible,
				m_coreSelection.Zoomed,
				m_paintingController.PaintMode
			)
			.Select(x => x.Any(y => y))
			.Subscribe(x => m_tweener.globalAmount = x ? 1 : 0)
			.AddTo(this);
	}

	protected virtual void PrepareSerialization()
	{
		// A fresh instance, so edits never touch the saved asset; it is destroyed together with
		// this component.
		m_currentConfig = ScriptableObject.CreateInstance<ColorSchemeConfig>();

		// After model changes have settled for two frames, every scheme component under the root
		// is pointed at the working config and the scheme is reapplied, so newly spawned segments
		// pick it up.
		m_modelRoot.Model
			.ThrottleFrame(2)
			.Select(x => m_modelRoot.GetComponentsInChildren<ModelSegmentColorScheme>().AsEnumerable())
			.Subscribe(x =>
				{
					x.ForEach(y => y.Config = m_currentConfig);
					m_modelRoot.ApplyColorScheme();
				}
			)
			.AddTo(this);

		// Reapplies the scheme on each map change, but only once a model exists.
		MaterialsForParts
			.Where(x => m_modelRoot.Model.Value != null)
			.ThrottleFrame(3)
			.Subscribe(x => m_modelRoot.ApplyColorScheme())
			.AddTo(this);

		this.OnDestroyAsObservable().Subscribe(x => Destroy(m_currentConfig)).AddTo(this);

		if (m_savedConfig != null)
		{
			// Copies the saved map into the working config and then pushes its entries into the
			// reactive collection.
			m_currentConfig.MaterialsForParts.Value = m_savedConfig.MaterialsForParts.Value;
			(from x in m_currentConfig.MaterialsForParts.Value select Tuple.Create(x.Key, x.Value)).ToArray().ForEach(entry => m_materialsForParts.Add(entry));
		}
		if (m_currentConfig.MaterialsForParts.Value != null)
		{
			m_currentConfig.MaterialsForParts.Value.ForEach(x => m_materialsForParts.Add(Tuple.Create(x.Key, x.Value)));
		}

		// Each map change is written into the working config and each core in the core list is
		// reloaded with it; Zip pairs cores and prefabs only up to the shorter list.
		MaterialsForParts
			.Do(x => m_currentConfig.MaterialsForParts.Value = x)
			.Do(x =>
				{
					if (m_coreSelection != null && m_coreSelection.coreList.cores != null && m_coreSelection.coreList.prefabs != null)
					{
						m_coreSelection.coreList.cores.Zip(m_coreSelection.coreList.prefabs, (core, prefab) => new { core, prefab }).ForEach(y => m_coreSelection.coreList.LoadCore(y.core, y.prefab, m_currentConfig));
					}
				}
			)
			.Subscribe()
			.AddTo(this);

		// The JSON text is refreshed one frame after the working map changes, by reading
		// ConfigJson from the config.
		m_currentConfig.MaterialsForParts
			.ThrottleFrame(CONFIG_THROTTLE_FRAMES)
			.Select(x => m_currentConfig.ConfigJson)
			.Subscribe(x => m_jsonEditView.inputField.text = x)
			.AddTo(this);

		// Save maps to true and Cancel to false; both close the panel, but only Save goes on to
		// parse the text.
		m_jsonEditView.buttonSave.OnClickAsObservable().Select(x => true)
#pragma warning disable RECS0021 // Warns about calls to virtual member functions occuring in the constructor
			.Merge(m_jsonEditView.buttonCancel.OnClickAsObservable().Select(x => false))
#pragma warning restore RECS0021 // Warns about calls to virtual member functions occuring in the constructor
			.Do(x => m_jsonEditView.panel.SetActive(false))
			.Where(x => x)
			.Subscribe(x =>
			{
				// Parses the edited JSON into the config, then rebuilds the collection from the
				// resulting map; clearing first removes parts that are no longer in the text, and
				// each add emits a separate update.
				m_currentConfig.ConfigJson = m_jsonEditView.inputField.text;

				var materials = m_currentConfig.MaterialsForParts.Value;
				m_materialsForParts.Clear();
				if (materials != null)
				{
					materials.ForEach(y => m_materialsForParts.Add(Tuple.Create(y.Key, y.Value)));
				}
			})
			.AddTo(this);

		// Copy and Paste move the panel text to and from the system clipboard.
		m_jsonEditView.buttonCopy.OnClickAsObservable().Subscribe(x => GUIUtility.systemCopyBuffer = m_jsonEditView.inputField.text).AddTo(this);
		m_jsonEditView.buttonPaste.OnClickAsObservable().Subscribe(x => m_jsonEditView.inputField.text = GUIUtility.systemCopyBuffer).AddTo(this);

		m_buttonEditJson.OnClickAsObservable().Subscribe(x => m_jsonEditView.panel.SetActive(true)).AddTo(this);

		m_buttonSaveConfig.enabled = false;
	}

	protected virtual void PrepareExtraction()
	{
		// The three sources get indices 0, 1 and 2, which pick the CurrentConfigurationView: 0 is
		// every attached prefab, 1 is the last blueprint chosen (its segment is the parent of the
		// detached connector's container), and 2 is only the core prefab. Each value is delayed, a
		// repeated identical prefab list is skipped, and the result is combined with the map so
		// that saved swatches follow edits.
		Observable.Merge(new[] {
				m_modelRoot.OnChanged.Select(x => m_modelRoot.transform).Where(x => x != null).Select(x => Tuple.Create<ModelSegment, string[]>(m_modelRoot, new[] { m_modelRoot.ParentConnector.Value }.Concat(m_modelRoot.Connectors).Where(y => y != null && ModelSegment.IsAttached(y)).Select(y => ModelSegment.GetCurrentPrefab(y)).Where(y => y != null).ToArray())),
				m_blueprintPicker.CurrentSelection.Where(x => x != null).Select(x => Tuple.Create(ModelSegment.GetContainer(m_blueprintPicker.SelectedDetachedConnector.Value).parentSegment, new[] { x })),
				m_modelRoot.Model.Where(x => x != null).Select(x => Tuple.Create<ModelSegment, string[]>(m_modelRoot, new[] { ModelSegment.GetCurrentPrefab(m_modelRoot.ParentConnector.Value) })),
			}
			.Index()
			.Select(x => x.Item2
				.Select(y => Tuple.Create(x.Item1, y.Item1, y.Item2))
				.SelectMany(y => Observable.Return(y).ThrottleFrame(SELECTION_THROTTLE_FRAMES).Throttle(TimeSpan.FromSeconds(SELECTION_THROTTLE_SECONDS)))
				.DistinctUntilChanged(y => y.Item3, new IEnumerableComparer<string>())
			)
			.Select(x => x.CombineLatest(MaterialsForParts, (val, partMaterials) => Tuple.Create(val.Item1, val.Item2, val.Item3, partMaterials)))
			.ToArray()
		)
		.Select(x =>
		{
			// Loads each prefab and collects its renderers, inactive ones included, so the
			// extracted palette covers hidden meshes too.
			var prefabs = x.Item3.Select(prefab => ModelSegment.LoadPrefab(m_modelRoot.prefabAssetPath, prefab));

			var foundRenderers = prefabs.SelectMany(prefab => prefab.GetComponentsInChildren<MeshRenderer>(true)).ToArray();

			var partMaterials = x.Item4;
			// Finds each prefab's saved material names, or an empty array when the prefab has
			// none.
			var savedMaterials = x.Item3.Select(y => partMaterials.Where(z => z.Key == y).Select(z => z.Value).FirstOrDefault()).Select(y => y != null ? y : new string[0] ).ToArray();
			// A saved palette is shown only when all prefabs share one list: [[a,b],[a,b]] gives
			// [a,b], while [[a,b],[]] or no prefabs at all gives an empty array.
			var finalSavedMaterials = savedMaterials != null && savedMaterials.Length > 0 && savedMaterials.All(y => y.SequenceEqual(savedMaterials.First())) ? savedMaterials.First() : new string[0];

			return new { SelectionType = x.Item1, Segment = x.Item2, Prefabs = x.Item3, Renderers = foundRenderers, ExtractedPalette = ModelSegmentColorScheme.ExtractPalette(foundRenderers), SavedPalette = finalSavedMaterials };
		})
		.Subscribe(x =>
			{
				// The palette is padded with nulls up to the swatch count so that Zip reaches
				// every swatch; swatches paired with null are hidden, and palette entries beyond
				// the swatch count are dropped.
				m_currentConfigurationViews[x.SelectionType].autoSwatches
					.Zip(x.ExtractedPalette.Concat(Enumerable.Repeat((ModelSegmentColorScheme.PaletteEntry)null, m_currentConfigurationViews[x.SelectionType].autoSwatches.Length)), (a, b) => Tuple.Create(a, b))
					.ForEach(swatch =>
						{
							swatch.Item1.image.gameObject.SetActive(swatch.Item2 != null);
							if(swatch.Item2 != null)
							{
								swatch.Item1.text.text = swatch.Item2.MaterialName;
								swatch.Item1.text.color = GetContrastingColor(swatch.Item2.OriginalColor);
								swatch.Item1.image.color = swatch.Item2.OriginalColor;
							}
						}
					);

				// Saved names are looked up in AllMaterials for their color; a name that is
				// missing there gets default(Color), which is transparent black.
				m_currentConfigurationViews[x.SelectionType].readSwatches
					.Zip(x.SavedPalette.Concat(Enumerable.Repeat((string)null, m_currentConfigurationViews[x.SelectionType].readSwatches.Length)), (a, b) => Tuple.Create(a, b == null ? null : Tuple.Create(b, AllMaterials.Value.Where(y => y.Item1 == b).Select(y => y.Item2).FirstOrDefault())))
					.ForEach(swatch =>
						{
							swatch.Item1.image.gameObject.SetActive(swatch.Item2 != null);
							if(swatch.Item2 != null)
							{
								swatch.Item1.text.text = swatch.Item2.Item1;
								swatch.Item1.text.color = GetContrastingColor(swatch.Item2.Item2);
								swatch.Item1.image.color = swatch.Item2.Item2;
							}
						}
					);
			}
			)
			.AddTo(this);

		// Merges every view's two load buttons into one stream; a click loads that button's swatch
		// names as the scheme.
		m_currentConfigurationViews.SelectMany(view => new[] {
				Tuple.Create(view.buttonLoadAuto, view.autoSwatches),
				Tuple.Create(view.buttonLoadStored, view.readSwatches),
			})
			.Select(x => x.Item1.OnClickAsObservable().Select(y => x.Item2))
			.GroupBy(x => Unit.Default).Select(x => x.Merge()).First().Subscribe(x =>  {
				// Only swatches with an active image count, so the hidden padding swatches are
				// skipped.
				SelectMaterials(x.Where(y => y.image.IsActive()).Select(y => y.text.text).ToArray());
			})
			.AddTo(this);
	}
	protected virtual void PrepareColorSchemeEditor()
	{
		// Loads every prefab of every type and collects all their renderers, inactive ones
		// included.
		var meshes = Enum.GetValues(typeof(ModelSegmentType)).Cast<ModelSegmentType>().SelectMany(x => m_modelRoot.ListPrefabs(x, true, true)).Select(x => ModelSegment.LoadPrefab(m_modelRoot.prefabAssetPath, x)).SelectMany(x => x.GetComponentsInChildren<MeshRenderer>(true)).ToArray();

		ModelSegmentColorScheme.ListCandidateMaterials(meshes).Select(x => Tuple.Create(x.name, x.color)).ForEach(x => m_allMaterials.Add(x));
		ModelSegmentColorScheme.ExtractPalette(meshes, 3).Select(x => Tuple.Create(x.MaterialName, (Color)x.OriginalColor)).ForEach(x => m_schemeMaterials.Add(x));

		// The template is hidden and detached from the list content, so clearing the list does not
		// destroy it.
		var template = m_schemeEditorView.materialListItemTemplate;
		template.SetActive(false);
		template.transform.SetParent(null, false);

		var container = m_schemeEditorView.materialList.content;

		// The list shows the materials that are not in the scheme and is rebuilt one frame after
		// either collection changes.
		Observable.CombineLatest(AllMaterials, SchemeMaterials, (all, scheme) => {
				return all.Where(x => !scheme.Any(y => y.Item1 == x.Item1));
			})
			.ThrottleFrame(SCHEME_THROTTLE_FRAMES)
			.Do(x => container.Cast<Transform>().Select(y => y.gameObject).ToArray().ForEach(y => DestroyImmediate(y)))
			.Do(materials =>
			{
				materials.ForEach(material =>
				{
					var item = Instantiate(template);
					item.transform.SetParent(container, false);
					item.SetActive(true);
					item.name = material.Item1;


					var elem = item.GetComponentsInChildren<Transform>().Where(y => y.name.Contains("Swatch")).FirstOrDefault();
					var text = elem.GetComponentInChildren<Text>();
					var image = elem.GetComponentInChildren<Image>();
					text.text = material.Item1;
					text.color = GetContrastingColor(material.Item2);
					image.color = material.Item2;
					

					// A click replaces the last scheme entry with this material.
					item.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(x =>
					{
						m_schemeMaterials.RemoveAt(m_schemeMaterials.Count - 1);
						m_schemeMaterials.Add(material);
					}).AddTo(this);
				});
			})
			.Subscribe(x => ScrollAutoLayoutFix.ReLayout(m_schemeEditorView.materialList))
			.AddTo(this);

		// Each scheme change writes the first N entries to the swatches, where N is the smaller of
		// the two counts.
		SchemeMaterials
			.SelectMany(x => x.Zip(m_schemeEditorView.materialSwatches, (a, b) => new { Material = a, Swatch = b }))
			.Subscribe(x => {
				x.Swatch.text.text = x.Material.Item1;
				x.Swatch.text.color = GetContrastingColor(x.Material.Item2);
				x.Swatch.image.color = x.Material.Item2;
			})
			.AddTo(this);

		// For swatch i, the up button moves entry i to i-1 and the down button moves it to i+1;
		// swatches without a button are skipped.
		m_schemeEditorView.materialSwatches
			.Index()
			.SelectMany(x => new[] { Tuple.Create(-1, x.Item2.buttonUp), Tuple.Create(1, x.Item2.buttonDown) }.Select(y => new { Button = y.Item2, From = x.Item1, To = x.Item1 + y.Item1 }))
			.Where(x => x.Button != null)
			.Select(x => x.Button.OnClickAsObservable().Select(y => x))
			.GroupBy(x => Unit.Default).Select(x => x.Merge()).First()
			.Subscribe(x => m_schemeMaterials.Move(x.From, x.To))
			.AddTo(this);
	}
	protected virtual void PreparePartColoring()
	{
		var view = m_partColoringView;

		// Pairs each group button with a stream of the part names it targets: none, all, the parts
		// whose saved list equals the scheme exactly, the parts of the current core, the current
		// configuration, the last blueprint, and the current core.
		new[] {
				Tuple.Create(view.buttonSelectNone, Observable.Return(new string[0])),
				Tuple.Create(view.buttonSelectAll, Observable.Return(AllParts.Select(y => y.Item1).ToArray())),
				Tuple.Create(view.buttonSelectCurrentScheme, SchemeMaterials.Select(y => y.Select(z => z.Item1).ToArray()).CombineLatest(MaterialsForParts, (materials, forParts) => forParts.Where(y => y.Value != null && y.Value.SequenceEqual(materials)).Select(y => y.Key).ToArray())),
				Tuple.Create(view.buttonSelectCoreShip, m_modelRoot.Model.Where(y => y != null).Select(y => ModelSegment.GetCurrentPrefab(m_modelRoot.ParentConnector.Value)).Select(y => y.Replace("_Connectors", string.Empty).Replace("_Core", string.Empty)).Select(y => {
					// Example: "_Foo_Core_" becomes "_Foo_" after the replace, then "Foo" after
					// trimming, which selects every part that starts with "Foo_".
					var coreName = ColorSchemeEditor.REGEX_STRIP_INITIAL_UNDERSCORE.Replace(y, String.Empty);
					coreName = ColorSchemeEditor.REGEX_STRIP_TRAILING_UNDERSCORE.Replace(coreName, String.Empty);
					return AllParts.Select(z => z.Item1).Where(z => z.StartsWith(coreName + "_")).ToArray();
				})),
				Tuple.Create(view.buttonSelectCurrentConfiguration, m_modelRoot.OnChanged.Select(y => m_modelRoot.transform).Where(y => y != null).Select(y => new[] { m_modelRoot.ParentConnector.Value }.Concat(m_modelRoot.Connectors).Where(z => z != null && ModelSegment.IsAttached(z)).Select(z => ModelSegment.GetCurrentPrefab(z)).Where(z => z != null).ToArray())),
				Tuple.Create(view.buttonSelectLastBlueprint, m_blueprintPicker.CurrentSelection.Where(y => y != null).Select(y => new[] { y })),
				Tuple.Create(view.buttonSelectCurrentCore, m_modelRoot.Model.Where(y => y != null).Select(y => new[] { ModelSegment.GetCurrentPrefab(m_modelRoot.ParentConnector.Value) })),
			}
			.Select(x =>
				{
					CombineLatest(SelectedParts, x.Item2, (selected, parts) => Tuple.Create(GetPartsSelectionState(parts, selected.ToArray()), selected.Count == 0, parts))
						.CombineLatest(MaterialsForParts, (state, materials) => Tuple.Create(state.Item1, state.Item2, state.Item3, materials))
						.CombineLatest(SchemeMaterials, (state, scheme) => new { Selection = state.Item1, Empty = state.Item2, Parts = state.Item3, PartMaterials = state.Item4, SchemeMaterials = scheme.Select(y => y.Item1).ToArray() })
						.Subscribe(state =>
							{
								// A button is disabled only when its group counts as Selected
								// while the selection is empty, which is the case for the
								// select-none button when nothing is selected.
								x.Item1.interactable = state.Selection != PartsSelectionState.Selected || !state.Empty;
								x.Item1.GetComponentInChildren<Text>().color = state.Selection == PartsSelectionState.Partial ? (Color)(Vector4.one * 0.5f) : Color.black;

								// The tint is white unless the group is fully selected. It is
								// green when every part in the group has a saved list equal to the
								// scheme, and yellow otherwise.
								if(state.Selection != PartsSelectionState.Selected || state.Empty)
								{
									x.Item1.targetGraphic.color = Color.white;
								}
								else
								{
									var partMaterials = state.Parts.Select(z => state.PartMaterials.Where(w => w.Key == z).Select(w => w.Value).FirstOrDefault()).Where(z => z != null).ToArray();
									if(partMaterials.Length == state.Parts.Length && partMaterials.All(y => y.SequenceEqual(state.SchemeMaterials)))
									{
										x.Item1.targetGraphic.color = Color.green;
									}
									else
									{
										x.Item1.targetGraphic.color = Color.yellow;
									}
								}
							}
						)
						.AddTo(x.Item1);

					// Holds the group's latest value, so a click toggles the group as it was at
					// that moment; it starts empty.
					var selection = new string[0];
					x.Item2.Subscribe(y => selection = y).AddTo(this);

					return x.Item1.OnClickAsObservable().SelectMany(y => Observable.Return(selection));
				}
			)
			.GroupBy(x => Unit.Default).Select(x => Observable.Merge(x.ToArray())).First()
			.Subscribe(x => TogglePartsSelection(x))
			.AddTo(this);

		// Builds one list row per part from a template that is detached and hidden, as in the
		// scheme list.
		var template = m_partColoringView.partsListItemTemplate;
		template.SetActive(false);
		template.transform.SetParent(null, false);

		var container = m_partColoringView.partsList.content;

		AllParts.ForEach(part => {
			var item = Instantiate(template);
			item.transform.SetParent(container, false);
			item.SetActive(true);
			item.name = part.Item1;

			var text = item.transform.GetComponentsInChildren<Transform>().Select(x => x.GetComponent<Text>()).Where(x => x != null && x.name == "Title").FirstOrDefault();
			text.text = part.Item1;

			var toggle = item.transform.GetComponentInChildren<Toggle>();

			// A click on the toggle flips only this part, and isOn is then driven from
			// SelectedParts, so the collection stays the authority.
			toggle.OnPointerClickAsObservable().Subscribe(x => TogglePartsSelection(new [] { part.Item1 })).AddTo(toggle);

			SelectedParts.Select(x => x.Contains(part.Item1)).Subscribe(x => toggle.isOn = x).AddTo(toggle);

			var buttonImport = item.GetComponentInChildren<Button>();

			// The row's import button loads that part's saved material names into the scheme, if
			// it has any.
			buttonImport.OnPointerClickAsObservable()
				.Select(x => { 
					string[] r; return !MaterialsForParts.Value.TryGetValue(part.Item1, out r) ? null : r;
				})
				.Where(x => x != null)
				.Subscribe(x => SelectMaterials(x))
				.AddTo(buttonImport);

			var state = item.transform.GetComponentsInChildren<Transform>().Where(x => x.name == "State").First().GetComponent<Text>();


			// The label reads Saved when the map has an entry for the part, Auto for Attached
			// parts and Inherits for the rest; the import button is shown only when an entry
			// exists.
			MaterialsForParts.Select(x => x.Where(y => y.Key == part.Item1).Select(y => y.Value).FirstOrDefault() != null)
				.Do(x => buttonImport.gameObject.SetActive(x))
				.Subscribe(x => 
					{
						if(x) {
							state.text = "Saved";
						}
						else if(part.Item2 == ModelSegmentType.Attached) {
							state.text =  "Auto";
						}
						else {
							state.text = "Inherits";
						}
					}
				)
				.AddTo(state);
		});

		// Switch keeps only the click stream that belongs to the latest scheme and selection, so a
		// click applies the current values. Each selected part's old entry is removed and a new
		// one with the scheme names is added.
		CombineLatest(
			SchemeMaterials,
			SelectedParts,
			(materials, parts) => Tuple.Create(materials.Select(y => y.Item1).ToArray(), parts.ToArray())
		)
		.Select(x => m_partColoringView.buttonApply.OnClickAsObservable().Select(y => x))
		.Switch()
		.Do(x => Debug.Log($"Applying scheme {string.Join(", ", x.Item1)} to parts {string.Join(", ", x.Item2)}"))
		.SelectMany(x => x.Item2.AsEnumerable().ToObservable().Select(y => Tuple.Create(y, x.Item1)))
		.Do(x => m_materialsForParts.Where(y => y.Item1 == x.Item1).ToArray().ForEach(y => m_materialsForParts.Remove(y)))
		.Subscribe(x => m_materialsForParts.Add(x))
		.AddTo(this);

		// Removes saved entries for the selected parts; selected parts without an entry are
		// skipped.
		m_partColoringView.buttonReset.OnClickAsObservable()
			.Select(x => SelectedParts.Value.ToArray())
			.Do(x => Debug.Log($"Resetting schemes of parts {string.Join(", ", x)}"))
			.Select(x => m_materialsForParts.Where(y => x.Contains(y.Item1)).Select(y => y.Item1).ToArray())
			.SelectMany(x => x.AsEnumerable().ToObservable())
			.Subscribe(x => m_materialsForParts.Remove(m_materialsForParts.FirstOrDefault(y => y.Item1 == x)))
			.AddTo(this);

		// Imports from the first selected part that has a saved list.
		m_partColoringView.buttonImport.OnClickAsObservable()
			.Select(x => SelectedPartMaterials.Value.FirstOrDefault(y => y.Item2 != null && y.Item2.Length > 0))
			.Where(x => x != null)
			.Select(x => x.Item2)
			.Subscribe(x => SelectMaterials(x))
			.AddTo(this);

		SelectedParts.Select(x => x.Count > 0).DistinctUntilChanged()
			.Subscribe(x => m_partColoringView.buttonReset.interactable = m_partColoringView.buttonApply.interactable = m_partColoringView.buttonImport)
			.AddTo(this);

		// Import is enabled only when all selected parts with saved lists share the same list:
		// [a,b] and [a,b] enable it, while [a] and [b] disable it, as does a selection with no
		// saved lists.
		Merge(
				SelectedPartMaterials.Select(x => x.Count > 0).Where(x => !x),
				SelectedPartMaterials.Where(x => x.Count > 0).Select(x => !x.Any(y => x.Count - x.Where(z => z.Item2.SequenceEqual(y.Item2)).Count() >= 1))
			)
			.DistinctUntilChanged()
			.Subscribe(x => m_partColoringView.buttonImport.interactable = x)
			.AddTo(this);
	}

	/// <summary>
	/// Puts the requested names that exist in AllMaterials first, then the current scheme, then all
	/// materials, removes duplicate names and keeps four. Example: request [c] with scheme
	/// [a,b,c,d] gives [c,a,b,d]; unknown names are dropped, and the clear followed by adds emits
	/// intermediate states.
	/// </summary>
	private void SelectMaterials(string[] materials)
	{
		var resultMaterials = materials.Select(x => AllMaterials.Value.FirstOrDefault(y => x == y.Item1)).Where(x => x != null).Concat(SchemeMaterials.Value).Concat(AllMaterials.Value).GroupBy(y => y.Item1).Select(y => y.First()).Take(4).ToArray();

		m_schemeMaterials.Clear();
		resultMaterials.ForEach(y => m_schemeMaterials.Add(y));
	}

	/// <summary>
	/// A non-empty group that lies wholly in the selection, or an empty group with an empty
	/// selection, counts as Selected. A group only partly selected counts as Partial. Anything
	/// else, including an empty group with a non-empty selection, counts as Unselected. The current
	/// selection is used when none is passed.
	/// </summary>
	private PartsSelectionState GetPartsSelectionState(string[] parts, string[] selection = null)
	{
		if(selection == null)
		{
			selection = SelectedParts.Value.ToArray();
		}

		if((parts.All(x => selection.Contains(x)) && parts.Length > 0) || parts.Length + selection.Length == 0)
			return PartsSelectionState.Selected;
		else if(parts.Length > 0 && parts.Any(x => selection.Contains(x)))
			return PartsSelectionState.Partial;
		else
			return PartsSelectionState.Unselected;
	}

	/// <summary>
	/// An empty group clears the whole selection, a fully selected group is removed, and any other
	/// group has its missing names added.
	/// </summary>
	private void TogglePartsSelection(string[] parts)
	{
		if(parts.Length == 0)
		{
			Debug.Log("Deselecting all");
			m_selectedParts.Clear();
		}
		else if(GetPartsSelectionState(parts) == PartsSelectionState.Selected)
		{
			parts.ForEach(x => m_selectedParts.Remove(x));
			Debug.Log("Deselecting: " + string.Join(", ", parts));
		}
		else
		{
			parts.Where(x => !m_selectedParts.Contains(x)).ForEach(x => m_selectedParts.Add(x))	;
			Debug.Log("Selecting: " + string.Join(", ", parts));
		}
	}

	/// <summary>
	/// Loads every part prefab and gathers its renderers; grouping by Unit turns them into one
	/// group, so ListCandidateMaterials receives a single array.
	/// </summary>
	private Material[] ListMaterials(MeshRenderer[] renderers)
	{
		return AllParts.Select(x => ModelSegment.LoadPrefab(m_modelRoot.prefabAssetPath, x.Item1)).SelectMany(x => x.GetComponentsInChildren<MeshRenderer>(true)).GroupBy(x => Unit.Default).Select(x => ModelSegmentColorScheme.ListCandidateMaterials(x.ToArray())).First();
	}

	/// <summary>
	/// Converts the color to 8-bit RGB and then to CIE Luv. Lightness above 50 on the 0 to 100
	/// scale gets black text and anything else white, e.g. white (L = 100) gets black and pure blue
	/// (L ≈ 32) gets white.
	/// </summary>
	private static Color GetContrastingColor(Color color)
	{
		var color32 = (Color32)color;
		var input = new Rgb() { R = color32.r, G = color32.g, B = color32.b };
		var luv = new Luv();
		luv.Initialize(input);

		return luv.L > 50 ? Color.black : Color.white;
	}
}
