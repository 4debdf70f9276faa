/*
 * Extracts a small per-material color palette from a model segment's mesh renderers, keeps a
 * default palette and a current palette, and recolors renderers by cloning their plain materials
 * with palette colors. Init builds the default palette from the renderers that belong to the
 * segment, and the Palette setter reports changes up the chain of color schemes. ApplyPalette maps
 * each material name to a palette entry, either through the config's per-part name list or by
 * name. It reuses cached clones and turns color changes on cached clones into timed transitions.
 * Those transitions live in a static table shared by every instance, and Update advances them.
 */
using System;
using MoreLinq;
using UnityEngine;
using UniRx;
using LinqTools;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ModelSegmentColorScheme : MonoBehaviour
{
	/// <summary>
	/// Example: "Mat 12 (Instance)" matches as a whole and becomes "0000000000" + "12", from which
	/// GetSortFormattedMaterialName keeps "012".
	/// </summary>
	private const string MATERIAL_NAME_SORT_PATTERN = "^Mat\\s*([0-9]+).*";
	private const string MATERIAL_NAME_SORT_REPLACEMENT = "0000000000$1";
	/// <summary>
	/// Only materials whose name starts with "Mat", optional whitespace and digits count as
	/// recolorable candidates.
	/// </summary>
	private const string MATERIAL_NAME_ALLOWED_PATTERN = "^Mat\\s*([0-9]+).*";
	/// <summary>
	/// Maps a material in transition to its start time (Time.time) and its duration in seconds.
	/// </summary>
	private static readonly Dictionary<Material, Tuple<float, float>> TRANSITION_CACHE = new Dictionary<Material, Tuple<float, float>>();
	private const int MAX_COLOR_COUNT = 3;
	private static readonly Regex MATERIAL_NAME_SORT_REGEX = new Regex(MATERIAL_NAME_SORT_PATTERN);
	private static readonly Regex MATERIAL_NAME_ALLOWED_REGEX = new Regex(MATERIAL_NAME_ALLOWED_PATTERN);
	public static readonly IColorTransformer DEFAULT_COLOR_TRANSFORMER = new LightnessLevelsColorTransformer {
		InputLow = 9.5f, 
		OutputLow = 0.0f, 
		Bias = -0.17f
	};
	private static Shader s_defaultShader;
	private static Shader s_colorTweenShader;
	private static int? s_secondColorPropertyId;
	private static int? s_tweenFactorPropertyId;
	/// <summary>
	/// The built-in shader is found by creating a temporary quad primitive and reading its
	/// material's shader. The quad is destroyed at once so no object stays in the scene.
	/// </summary>
	private static Shader DefaultShader {
		get {
			if (s_defaultShader == null) {
				GameObject temp = GameObject.CreatePrimitive(PrimitiveType.Quad);
				s_defaultShader = temp.GetComponent<MeshRenderer>().sharedMaterial.shader;
				GameObject.DestroyImmediate(temp);
			}
			return s_defaultShader;
		}
	}
	private static Shader ColorTweenShader {
		get {
			if (s_colorTweenShader == null) {
				// If the shader is not found, the field stays null and the lookup runs again on
				// the next access.
				s_colorTweenShader = Shader.Find("Standard (Color Tween)");
			}
			return s_colorTweenShader;
		}
	}
	private static int SecondColorPropertyId {
		get {
			if (!s_secondColorPropertyId.HasValue) {
				s_secondColorPropertyId = Shader.PropertyToID("_Color2");
			}
			return s_secondColorPropertyId.Value;
		}
	}

	private static int TweenFactorPropertyId {
		get {
			if (!s_tweenFactorPropertyId.HasValue) {
				s_tweenFactorPropertyId = Shader.PropertyToID("_ColorTweenFactor");
			}
			return s_tweenFactorPropertyId.Value;
		}
	}
	public ModelSegment m_modelSegment;
	/// <summary>
	/// Falls back to a ModelSegment on the same GameObject when the field is unassigned.
	/// </summary>
	public ModelSegment ModelSegment { get { return m_modelSegment != null ? m_modelSegment : GetComponent<ModelSegment>(); } }
	private PaletteEntry[] _defaultPalette;
	public PaletteEntry[] DefaultPalette {
		get {
			if (_defaultPalette == null) {
				_defaultPalette = new PaletteEntry[0];
			}
			return _defaultPalette;
		}
		set {
			if (value == null) {
				value = new PaletteEntry[0];
			}
			_defaultPalette = value;
		}
	}
	private PaletteEntry[] _palette;
	/// <summary>
	/// Neither palette getter ever returns null, and assigning null stores an empty array.
	/// </summary>
	public PaletteEntry[] Palette {
		get {
			if (_palette == null) {
				_palette = new PaletteEntry[0];
			}
			return _palette;
		}
		set {
			if (value == null) {
				value = new PaletteEntry[0];
			}
			// Compares element by element through PaletteEntry.Equals. Listeners are notified only
			// when the new sequence differs.
			bool isDirty = !value.SequenceEqual(Palette);

			_palette = value;

			if (isDirty) {
				NotifyColorSchemeChanged();
			}
		}
	}
	public ColorSchemeConfig Config { get; set; }

	/// <summary>
	/// Falls back to the palette's own material names, in palette order, when no config list
	/// applies.
	/// </summary>
	public string[] ResolveMaterialNames(ColorSchemeConfig config = null, string partOverride = null) {
		var materials = ResolveMaterialNames(ModelSegment, config, partOverride);
		if (materials == null) {
			materials = Palette.Select(x => x.MaterialName).ToArray();
		}
		return materials;
	}
	public static string[] ResolveMaterialNames(ModelSegment modelSegment = null, ColorSchemeConfig config = null, string partOverride = null) {
		// Without an explicit config, the first non-null Config is used, searching the segment's
		// own transform and then its ancestors.
		if (config == null && modelSegment != null) {
			config = new Transform[] { modelSegment.transform }
				.Concat(TransformAncestry.GetAncestors(modelSegment.transform))
				.Select(x => x.GetComponent<ModelSegmentColorScheme>())
				.Where(x => x != null)
				.Select(x => x.Config)
				.Where(x => x != null)
				.FirstOrDefault();
		}
		if (config == null) {
			return null;
		}

		string[] result = null;

		// A part override takes priority over the segment's current prefab as the lookup key.
		if (partOverride != null) {
			config.MaterialsForParts.Value.TryGetValue(partOverride, out result);
		}
		else if (modelSegment != null && modelSegment.CurrentPrefab != null) {
			config.MaterialsForParts.Value.TryGetValue(modelSegment.CurrentPrefab, out result);
		}
		
		// Walks up the parent segments and tries each one's CurrentPrefab until a list is found.
		// If the override missed, the walk starts by retrying the segment's own prefab. The result
		// is null when no segment in the chain has an entry.
		while (result == null && modelSegment != null) {
			var prefabKey = modelSegment.CurrentPrefab;
			if (prefabKey != null) {
				config.MaterialsForParts.Value.TryGetValue(prefabKey, out result);
			}
			modelSegment = modelSegment.Parent.Value;
		}

		return result;
	}

	/// <summary>
	/// Notifies this segment, then the nearest scheme among the ancestors, which repeats the
	/// process. The change therefore bubbles up until no ancestor scheme is found or a scheme has
	/// no segment.
	/// </summary>
	private void NotifyColorSchemeChanged() {
		if (ModelSegment != null) {
			ModelSegment.NotifyColorSchemeChanged();

			var parentColorScheme = TransformAncestry.GetAncestors(transform).Select(x => x.GetComponent<ModelSegmentColorScheme>()).Where(x => x != null).FirstOrDefault();
			if (parentColorScheme != null) {
				parentColorScheme.NotifyColorSchemeChanged();
			}
		}
	}
	
	/// <summary>
	/// Cloned materials are keyed by owning segment and source material name. The same clone is
	/// therefore reused across ApplyPalette calls, which is what allows transitions.
	/// </summary>
	private IDictionary<Tuple<ModelSegment,string>, Material> _materialCache;
	public IDictionary<Tuple<ModelSegment,string>, Material> MaterialCache {
		get {
			if (_materialCache == null) {
				_materialCache = new Dictionary<Tuple<ModelSegment,string>, Material>();
			}
			return _materialCache;
		}
	}
	/// <summary>
	/// When set, OnDestroy destroys every cached clone and drops any pending transitions for them.
	/// </summary>
	public bool AutoDestroyMaterialCache { get; set; }

	public class PaletteEntry {
		public string MaterialName;
		public Color32 OriginalColor;
		public Color32 SavedColor;
		/// <summary>
		/// Reading snaps SavedColor to the closest brick color. Writing replaces SavedColor with
		/// that brick color's exact value.
		/// </summary>
		public BrickColor BrickColor {
			get {
				return BrickColorUtils.GetClosest(SavedColor);
			}
			set {
				SavedColor = BrickColorExts.ToColor32(value);
			}
		}

		#region Equals
		public override bool Equals(object obj) {
			var a = obj as PaletteEntry;
			if (a == null) {
				return false;
			}
			return base.Equals(obj) 
				&& ((MaterialName == null) == (a.MaterialName == null))
				&& (MaterialName == null || MaterialName.Equals(a.MaterialName))
				&& OriginalColor.Equals(a.OriginalColor)
				&& SavedColor.Equals(a.SavedColor);
		}
		public bool Equals(PaletteEntry p) {
			return Equals((object) p);
		}
		#endregion

		/// <summary>
		/// Combines the two colors and the name by multiplying by 13 and XOR-ing. A null name
		/// contributes 0.
		/// </summary>
		public override int GetHashCode() {
			var hash = OriginalColor.GetHashCode();
				hash *= 13;
				hash ^= (MaterialName != null ? MaterialName.GetHashCode() : 0);
				hash *= 13;
				hash ^= SavedColor.GetHashCode();

			return hash;
		}
		public override string ToString() {
			return string.Format ("PaletteEntry[MaterialName: {0}, OriginalColor: {1}, BrickColor: {2}]", MaterialName, OriginalColor, BrickColor);
		}

	}

	private void Start() {}

	private int prevFrame = -1;
	void Update() {
		// Guards against running the transition pass twice in one frame for this instance.
		if (prevFrame != Time.frameCount) {
			prevFrame = Time.frameCount;

			List<Material> cleanUpList = null;
			foreach (var kvp in TRANSITION_CACHE) {
				// Progress runs from 0 to 1. Example: start 10 s, duration 2 s, now 11 s gives
				// 0.5. Once it reaches 1, _Color2 is set to the final color and the entry is
				// queued for removal.
				float val = Mathf.Min(1, ((Time.time - kvp.Value.Item1) / kvp.Value.Item2));
				if (val >= 1) {
					if (cleanUpList == null) {
						cleanUpList = new List<Material>();
					}
					cleanUpList.Add(kvp.Key);
					kvp.Key.SetColor(SecondColorPropertyId, kvp.Key.color);
				}
				else {
					kvp.Key.SetFloat(TweenFactorPropertyId, val);
				}
			}

			// Removal happens after the loop because the dictionary cannot be modified while it is
			// being enumerated.
			if (cleanUpList != null) {
				foreach (var key in cleanUpList) {
					TRANSITION_CACHE.Remove(key);
				}
			}
		}
	}

	void OnDestroy() {
		if (_materialCache != null && AutoDestroyMaterialCache) {
			foreach (var material in _materialCache.Values) {
				TRANSITION_CACHE.Remove(material);
				Destroy(material);
			}
		}
	}

	public static ModelSegmentColorScheme Get(ModelSegment segment) {
		// Looks on the segment's model first, then on the segment itself. A null model is skipped,
		// and the result is null if neither has a scheme.
		return new Component[] { segment.Model.Value, segment }
			.Where (x => x != null)
				.Select (x => x.GetComponent<ModelSegmentColorScheme>())
				.Where (x => x != null)
				.FirstOrDefault();
	}

	public static ModelSegmentColorScheme Load(ModelSegment segment, ModelSegmentSpecification spec) {
		// A scheme is created only when the specification carries a non-empty palette. Otherwise
		// an existing scheme or null is returned.
		if (spec != null && spec.Palette != null && spec.Palette.Length > 0) {
			return GetOrCreate(segment, spec);
		}
		return Get(segment);
	}

	public static ModelSegmentColorScheme GetOrCreate(ModelSegment segment, ModelSegmentSpecification spec = null) {
		var colorScheme = Get(segment);
		if (colorScheme == null) {
			// The new component goes on the model's GameObject, so segment.Model.Value must be set
			// here.
			colorScheme 
				= segment.Model.Value.gameObject.AddComponent<ModelSegmentColorScheme>()
					.Init (segment, spec);
		}
		return colorScheme;
	}

	private class MeshMaterialInfo {
		public string materialName;
		public int vertexCount;
		public List<Color> color;
	}

	/// <summary>
	/// Groups candidate materials by name across all renderers. Submesh i is paired with material
	/// slot i, up to the smaller of the two counts. vertexCount sums triangle index counts, three
	/// per triangle, and each occurrence's color is kept for averaging. The list is sorted by that
	/// count in descending order, so materials covering the most geometry come first.
	/// </summary>
	private static List<MeshMaterialInfo> GetMeshMaterialInfo(MeshRenderer[] renderers) {
		var result = new Dictionary<string, MeshMaterialInfo>();
		foreach (MeshRenderer currentRenderer in renderers) {
			MeshFilter meshFilter = currentRenderer.GetComponent<MeshFilter>();
			if (meshFilter != null) {
				for (int i = 0; i < currentRenderer.sharedMaterials.Length && i < meshFilter.sharedMesh.subMeshCount; i++) {
					var material = currentRenderer.sharedMaterials[i];
					if (CheckIsCandidateMaterial(material)) {
						MeshMaterialInfo currentInfo;
						if (result.TryGetValue(material.name, out currentInfo)) {
							currentInfo.vertexCount += meshFilter.sharedMesh.GetTriangles(i).Length;
							currentInfo.color.Add(material.color);
						}
						else {
							currentInfo = new MeshMaterialInfo();
							currentInfo.materialName = material.name;
							currentInfo.vertexCount = meshFilter.sharedMesh.GetTriangles(i).Length;
							currentInfo.color = new List<Color>();
							currentInfo.color.Add(material.color);
							result.Add(material.name, currentInfo);
						}
					}
				}
			}
		}
		var buffer = new List<MeshMaterialInfo>();
		foreach (var it in result.Values) {
			buffer.Add(it);
		}
		buffer.Sort((a, b) => b.vertexCount.CompareTo(a.vertexCount));

		return buffer;
	}

	private static bool CheckIsCandidateMaterial(Material material) {
		// A candidate uses the built-in default shader, has no main texture, has an allowed name
		// and is fully opaque.
		bool result = material != null
			&& material.shader == DefaultShader 
			&& material.mainTexture == null 
			&& MATERIAL_NAME_ALLOWED_REGEX.IsMatch(material.name) 
			&& material.color.a == 1.0f;
		return result;
	}

	public static Material[] ListCandidateMaterials(MeshRenderer[] renderers) {
		// Keeps the first material of each name and orders them by the numeric sort key.
		var result 
			= renderers.SelectMany (x => x.sharedMaterials)
				.Where (x => CheckIsCandidateMaterial(x))
				.GroupBy (x => x.name)
				.Select (x => x.First())
				.OrderBy (x => GetSortFormattedMaterialName(x.name))
				.ToArray();
		return result;
	}

	public static PaletteEntry[] ExtractPalette(MeshRenderer[] renderers, int maxColors = MAX_COLOR_COUNT, bool sortAlphabetically = true, ColorSchemeConfig config = null, string partOverride = null, IColorTransformer transformer = null) {
		var palette = new List<PaletteEntry>();

		var meshPalette = GetMeshMaterialInfo(renderers);

		string[] materials = null;
		// A configured name list is used only when both config and partOverride are given.
		if (config != null && partOverride != null) {
			config.MaterialsForParts.Value.TryGetValue(partOverride, out materials);
		}

		if (materials != null) {
			// Configured names come first and in config order, so palette index i lines up with
			// configured name i in ApplyPalette. Names absent from the meshes are skipped. Each
			// color is the average of all occurrences: (1,0,0,1) and (0,0,1,1) average to
			// (0.5,0,0.5,1).
			for (var i = 0; i < materials.Length; i++) {
				var meshEntry = meshPalette.Where(y => y.materialName == materials[i]).FirstOrDefault();
				if (meshEntry == null) {
					continue;
				}
				Color32 resColor = (Color)(meshEntry.color.Aggregate(Vector4.zero, (acc, it) => acc + (Vector4)it) / meshEntry.color.Count);
				Color32 finalColor = transformer != null ? transformer.Transform(resColor) : resColor;

				palette.Add(new PaletteEntry {
					MaterialName = meshEntry.materialName,
					OriginalColor = finalColor,
					SavedColor = finalColor
				});
			}
		}

		// Tops the palette up to maxColors with the highest-coverage materials not already
		// present.
		for (var i = 0; i < meshPalette.Count && palette.Count < maxColors; i++) {
			var entry = meshPalette [i];

			if (palette.Select(y => y.MaterialName).Contains(entry.materialName)) {
				continue;				
			}

			Vector4 col = (entry.color.Aggregate(Vector4.zero, (acc, it) => acc + (Vector4)it) / entry.color.Count);
			Color32 color = (Color)col;
			palette.Add (new PaletteEntry {
				MaterialName = entry.materialName,
				OriginalColor = color,
				SavedColor = color
			});
		}

		// Sorting is skipped when a configured list was used, so that list's index order is
		// preserved.
		if (sortAlphabetically && materials == null) {
			palette.Sort ((a, b) => GetSortFormattedMaterialName(a.MaterialName).CompareTo (GetSortFormattedMaterialName(b.MaterialName)));
		}

		return palette.ToArray ();
	}

	private static string GetSortFormattedMaterialName(string materialName) {
		string replaced = MATERIAL_NAME_SORT_REGEX.Replace(materialName, MATERIAL_NAME_SORT_REPLACEMENT);

		// Keeps the last three characters, or the whole string if it is shorter. "Mat 7" sorts as
		// "007" and before "Mat 12" as "012". Names that do not match the pattern sort by their
		// own last three characters.
		return replaced.Substring(replaced.Length - Mathf.Min(3, replaced.Length));
	}

	public static void ApplyPalette(MeshRenderer[] renderers, PaletteEntry[] palette, IDictionary<Tuple<ModelSegment, string>, Material> materialCache = null, float transitionDuration = 0.0f, ColorSchemeConfig config = null, string partOverride = null) {
		renderers.ToList().ForEach(x => ApplyPalette(x, palette, materialCache, transitionDuration, config, partOverride, MAX_COLOR_COUNT));
	}

	public static void ApplyPalette(MeshRenderer renderer, PaletteEntry[] palette, IDictionary<Tuple<ModelSegment, string>, Material> materialCache = null, float transitionDuration = 0.0f, ColorSchemeConfig config = null, string partOverride = null, int maxColors = MAX_COLOR_COUNT) {
		// The nearest ModelSegment is searched starting at the renderer's own transform.
		var ancestors = new Transform[] { renderer.transform }.Concat(TransformAncestry.GetAncestors(renderer.transform));
		var segment = ancestors.Select(x => x.GetComponent<ModelSegment>()).Where(x => x != null).FirstOrDefault();

		if (config == null) {
			config = ancestors
				.Select(x => x.GetComponent<ModelSegmentColorScheme>()).Where(x => x != null)
				.Select(x => x.Config).Where(x => x != null)
				.FirstOrDefault();
		}

		string[] materials = ResolveMaterialNames(segment, config, partOverride);
		// Pairs each configured material name with its position in the list.
		Tuple<int, string>[] indexedMaterials = materials == null ? null : materials.Index().ToArray();

		renderer.materials = renderer.sharedMaterials.Select(mat => {
			// Textured materials and those with other shaders are left unchanged. The tween shader
			// is accepted because cached clones may have been switched to it.
			if ((mat.shader != DefaultShader && mat.shader != ColorTweenShader) || mat.mainTexture != null) {
				return mat;
			}

			Color32? paletteMaterial;
			if (indexedMaterials != null) {
				// The material's position in the configured list selects the palette entry at the
				// same index, if that index is below maxColors. Example: list ["Mat 2","Mat 5"]
				// and material "Mat 5" give index 1, so palette[1] is used. In both branches the
				// color is snapped to the closest brick color.
				paletteMaterial = indexedMaterials.Where(x => x.Item2 == mat.name).SelectMany(x => palette.Index().Where(y => y.Item1 < maxColors && (y.Item1 == x.Item1))).Select(y => (Color32?)BrickColorExts.ToColor32(y.Item2.BrickColor)).FirstOrDefault();
			}
			else {
				paletteMaterial = palette.Where(x => x.MaterialName.Equals(mat.name)).Select(x => (Color32?)BrickColorExts.ToColor32(x.BrickColor)).FirstOrDefault();
			}
			Material result;
			var key = Tuple.Create(segment, mat.name);
			// Without a cache, a new clone is made on every call.
			if (materialCache == null || !materialCache.TryGetValue(key, out result)) {
				if (paletteMaterial != null) {
					result = new Material(mat);
					// Keeping the source name lets later calls, which see these clones as shared
					// materials, still match palette names and cache keys.
					result.name = mat.name;
					result.color = paletteMaterial.Value;

					if (materialCache != null) {
						materialCache[key] = result;
					}
				}
				else {
					// Materials with no palette color are returned as they are and are not cached.
					result = mat;
				}
			}
			else if (paletteMaterial != null && result.color != paletteMaterial.Value) {
				Color oldColor = result.color;
				result.color = paletteMaterial.Value;

				if (result.shader == ColorTweenShader || result.shader == DefaultShader) {
					if (result.shader == DefaultShader) {
						result.shader = ColorTweenShader;
					}
					result.SetColor(SecondColorPropertyId, oldColor);
					result.SetFloat(TweenFactorPropertyId, 0.0f);

					if (transitionDuration > 0.0f) {
						TRANSITION_CACHE[result] = Tuple.Create(Time.time, transitionDuration);
					}
					else {
						// With no duration, the clone goes back to the default shader and any
						// pending transition is dropped, so the new color applies at once.
						if (result.shader == ColorTweenShader) {
							result.shader = DefaultShader;
						}
						TRANSITION_CACHE.Remove(result);
					}
				}
			}
			return result;
		}).ToArray();
	}

	public static PaletteEntry[] ExtractAndApplyPalette(MeshRenderer[] renderers, ColorSchemeConfig config = null, string partOverride = null, IColorTransformer transformer = null) {

		var palette = ExtractPalette(renderers, config: config, partOverride: partOverride, transformer: transformer);
		// No cache is passed, so every renderer receives freshly cloned materials.
		ApplyPalette(renderers, palette, config: config, partOverride: partOverride);
		return palette;
	}

	public ModelSegmentColorScheme Init(ModelSegment segment, ModelSegmentSpecification specification = null, ColorSchemeConfig config = null) {
		if (config == null) {
			// Falls back to the config returned by ColorSchemeConfig.Load(null).
			config = ColorSchemeConfig.Load(null);
		}

		Config = config;
		m_modelSegment = segment;

		if (segment.Model.Value != null) {
			// Only renderers whose nearest ModelSegment ancestor is this segment are sampled,
			// which excludes nested child segments. Their colors pass through the default color
			// transformer.
			_defaultPalette = ExtractPalette(segment.Model.Value.GetComponentsInChildren<MeshRenderer>().Where(x => {
				return TransformAncestry.GetAncestors(x.transform).Select(y => y.GetComponent<ModelSegment>()).Where(y => y != null).FirstOrDefault() == segment;
			}).ToList().ToArray(), config: config, partOverride: segment.CurrentPrefab, transformer: DEFAULT_COLOR_TRANSFORMER);

			if (specification != null && specification.Palette.Length > 0) {
				// The fields are set directly, bypassing the Palette setter, so Init raises no
				// change notification. It returns this so GetOrCreate can chain it after
				// AddComponent.
				_palette = specification.Palette;
			}
			else {
				_palette = _defaultPalette;
			}
		}

		return this;
	}

	public void UpdatePalette(IEnumerable<BrickColor> colorScheme, bool apply = true, float transitionDuration = 0) {
		// Pairs entries and colors by position, and Zip stops at the shorter sequence. Three
		// entries with two colors yield a two-entry palette. Names and original colors are kept.
		// Assigning through the setter sends a notification if anything changed.
		Palette = Palette.Zip(colorScheme, (a, b) => Tuple.Create(a, b))
			.Select(x => new PaletteEntry { MaterialName = x.Item1.MaterialName, OriginalColor = x.Item1.OriginalColor, BrickColor = x.Item2 })
			.ToList()
			.ToArray();
		
		if (apply && ModelSegment != null) {
			ModelSegment.ApplyColorScheme(transitionDuration);
		}
	}
}
