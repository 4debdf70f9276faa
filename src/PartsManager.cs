using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily created singleton holding the catalogue of ship parts (Resources text asset
/// "Data/Parts", one CSV line per part). Only unlock and first display times are persisted,
/// under allPartsKey.
/// </summary>
public class PartsManager
{
	private const string CATALOGUE_PATH = "Data/Parts";

	private List<Part> allParts;
	private string allPartsKey = "/PartsManagerAllParts";

	/// <summary>
	/// What is saved per part that is unlocked or displayed.
	/// </summary>
	public class PartProgress
	{
		public string fileName;
		public DateTime? unlockTime;
		public DateTime? firstDisplayTime;
	}

	#region singelton
	protected PartsManager()
	{
		allParts = loadCatalogue();

		List<PartProgress> storedProgress = DataManager.loadEntityAtPath<List<PartProgress>>(allPartsKey);

		if (storedProgress != null)
		{
			foreach (PartProgress progress in storedProgress)
			{
				int index = allParts.FindIndex(x => x.fileName == progress.fileName);
				if (index < 0)
				{
					continue;
				}
				Part part = allParts[index];
				if (progress.firstDisplayTime.HasValue)
				{
					// A part displayed in an earlier run is rebuilt as unlocked and displayed (Part's
					// marker time), which is what the rules read: not new for any screen of this run.
					part = new Part(part.fileName, part.partType, part.firePower, part.maneuver, part.speed, part.size, true);
					allParts[index] = part;
				}
				else if (progress.unlockTime.HasValue)
				{
					part.unlockPart(progress.unlockTime);
				}
			}
		}
	}

	private static PartsManager _instance = null;

	public static PartsManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PartsManager();
			}
			return _instance;
		}
	}
	#endregion

	/// <summary>
	/// Columns: fileName, type, fire power, maneuver, speed, size, unlocked (1 or 0); the first line
	/// is the header.
	/// </summary>
	private static List<Part> loadCatalogue()
	{
		List<Part> parts = new List<Part>();
		TextAsset catalogue = Resources.Load<TextAsset>(CATALOGUE_PATH);
		if (catalogue == null || string.IsNullOrEmpty(catalogue.text))
		{
			Debug.Log("Warning: no parts catalogue at " + CATALOGUE_PATH);
			return parts;
		}
		string[] lines = catalogue.text.Split('\n');
		for (int i = 1; i < lines.Length; i++)
		{
			string[] cells = lines[i].Trim().Split(',');
			if (cells.Length < 7)
			{
				continue;
			}
			parts.Add(new Part(cells[0],
				(ModelSegmentType)Enum.Parse(typeof(ModelSegmentType), cells[1]),
				float.Parse(cells[2], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse(cells[3], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse(cells[4], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse(cells[5], System.Globalization.CultureInfo.InvariantCulture),
				cells[6] == "1"));
		}
		return parts;
	}

	/// <summary>
	/// Null when no part has that name.
	/// </summary>
	public Part partForName(string name)
	{
		foreach (Part part in allParts)
		{
			if (part.fileName == name)
			{
				return part;
			}
		}
		return null;
	}

	/// <summary>
	/// A name not in the catalogue counts as locked, since nothing can unlock it.
	/// </summary>
	public bool isPartLocked(string name)
	{
		Part part = partForName(name);
		return part == null || !part.unlocked;
	}

	/// <summary>
	/// New means unlocked and not displayed before the given time, so a part first displayed by a
	/// screen stays new on that screen (since = its opening time).
	/// </summary>
	public bool isPartNew(string name, DateTime since)
	{
		Part part = partForName(name);
		return part != null && part.unlocked && (!part.displayed || part.firstDisplayTime.Value >= since);
	}

	public void markAsDisplayed(string[] names)
	{
		foreach (string name in names)
		{
			Part part = partForName(name);
			if (part != null)
			{
				part.markAsDisplayed();
			}
		}
		saveAllParts();
	}

	/// <summary>
	/// Null is accepted (empty reward slots) and does nothing.
	/// </summary>
	public void unlockPart(Part part)
	{
		if (part == null)
		{
			return;
		}
		Part stored = partForName(part.fileName);
		if (stored != null)
		{
			stored.unlockPart();
			saveAllParts();
		}
	}

	public void unlockAllParts()
	{
		allParts.ForEach(x => x.unlockPart());
		saveAllParts();
	}

	public void resetPartsProgress()
	{
		DataManager.deleteEntryAtPath(allPartsKey);

		// Part objects handed out before this call are no longer in the list.
		allParts = loadCatalogue();

		saveAllParts();
	}

	/// <summary>
	/// Unlocked parts not displayed yet.
	/// </summary>
	public List<Part> getAllNewParts()
	{
		return allParts.FindAll(x => x.unlocked && !x.displayed);
	}

	public List<Part> getAllUnlockedParts()
	{
		return allParts.FindAll(x => x.unlocked);
	}

	public List<Part> getAllUnlockedPartsOfType(ModelSegmentType type)
	{
		return allParts.FindAll(x => x.unlocked && x.partType == type);
	}

	private void saveAllParts()
	{
		List<PartProgress> progress = new List<PartProgress>();
		foreach (Part part in allParts)
		{
			if (part.unlocked || part.displayed)
			{
				progress.Add(new PartProgress { fileName = part.fileName, unlockTime = part.unlockTime, firstDisplayTime = part.firstDisplayTime });
			}
		}
		DataManager.saveEntityAtPath<List<PartProgress>>(progress, allPartsKey);
	}
}
