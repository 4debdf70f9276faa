/*
 * Keeps colour schemes per material list and persists them as one array through DataManager.
 * Entries loads on first read, falling back to an empty array when loading fails, and its setter
 * writes the whole array back. SaveColorSchemes replaces the schemes for a material list, and
 * LoadColorSchemes returns them as the nearest brick colours.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LinqTools;

public class ColorSchemeManager
{
	private const string            COLOR_SCHEMES_KEY = "/ColorSchemes";
	private static ColorSchemeManager s_instance;
	private ColorSchemeEntry[]      _entries;

	private ColorSchemeManager()
	{
		// Reading Entries here loads from storage when the singleton is created.
		ColorSchemeEntry[] ignored = Entries;
	}
	public static ColorSchemeManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new ColorSchemeManager();
			}
			return s_instance;
		}
	}
	private ColorSchemeEntry[] Entries
	{
		get
		{
			if (_entries == null)
			{
				try
				{
					_entries = DataManager.loadEntityAtPath<ColorSchemeEntry[]>(COLOR_SCHEMES_KEY);
				}
				catch
				{
					Debug.Log("Failed to load color schemes");
				}
				if (_entries != null)
				{
					Debug.Log("Read " + _entries.Length + " color schemes from storage");
				}
				else
				{
					_entries = new ColorSchemeEntry[0];
				}
			}
			return _entries;
		}
		set
		{
			if (value == null)
			{
				// Null is stored and saved as an empty array, so Entries never returns null.
				value = new ColorSchemeEntry[0];
			}
			_entries = value;
			try
			{
				DataManager.saveEntityAtPath<ColorSchemeEntry[]>(_entries, COLOR_SCHEMES_KEY);
				Debug.Log("Wrote " + _entries.Length + " color schemes to storage");
			}
			catch
			{
				Debug.Log("Failed to save color schemes");
			}
		}
	}

	public static void Initialize()
	{
	}
	public void SaveColorSchemes(
		string[] targetMaterials,
		IList<IList<BrickColor>> schemes)
	{
		var entries = new List<ColorSchemeEntry>();
		foreach (var entry in Entries)
		{
			// add existing entries if they cover a different set of materials
			if (!IsSameMaterials(targetMaterials, entry.TargetMaterials))
			{
				entries.Add(entry);
			}
		}
		foreach (var scheme in schemes)
		{
			// only valid schemes are saved
			if (scheme.Count > 0)
			{
				entries.Add(new ColorSchemeEntry
				{
					TargetMaterials = targetMaterials,
					Colors = scheme.Select(x => x.ToColor32()).ToArray()
				});
			}
		}
		// The in-memory array changes even if saving fails.
		Instance.Entries = entries.ToArray();
	}
	public IList<IList<BrickColor>> LoadColorSchemes(string[] targetMaterials)
	{
		var output = new List<IList<BrickColor>>();
		foreach (var entry in Entries)
		{
			if (IsSameMaterials(targetMaterials, entry.TargetMaterials))
			{
				output.Add(
					((Color32[])entry.Colors.Clone())
					.Select(x => BrickColorUtils.GetClosest(x))
					.ToArray());
			}
		}
		return output;
	}
	/// <summary>
	/// Order matters: ["a","b"] and ["b","a"] count as different sets.
	/// </summary>
	private static bool IsSameMaterials(
		IList<string> materials1,
		IList<string> materials2)
	{
		if (materials1.Count != materials2.Count)
		{
			return false;
		}
		for (int i = 0; i < materials1.Count; ++i)
		{
			if (materials1[i] != materials2[i])
			{
				return false;
			}
		}
		return true;
	}
}
