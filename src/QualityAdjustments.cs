/*
 * Picks a Low or Default quality level from processor count and total RAM, unless
 * DEBUG_FORCE_QUALITY is set, and applies it as Unity's master texture limit.
 */
using UnityEngine;

public static class QualityAdjustments
{
	public enum QualityOption { Default, Low }

	public static readonly QualityOption? DEBUG_FORCE_QUALITY = null;

	static long? _totalRamMemory;
	private static long TotalRamMemory
	{
		get
		{
			if (_totalRamMemory == null)
				_totalRamMemory = RamMemoryUtil.TotalRamMemory;
			return _totalRamMemory.Value;
		}
	}

	public static QualityOption QualityLevel
	{
		get
		{
			return DEBUG_FORCE_QUALITY ?? 
				(SystemInfo.processorCount <= 2 || TotalRamMemory < RAM_MEMORY_THRESHOLD
				? QualityOption.Low
				: QualityOption.Default);
		}
	}


	public static void AutoAdjustQualitySettings()
	{
		// Low maps to limit 1, which drops textures one mip level to half resolution, and Default
		// to 0; a Low device currently at 0 is raised to 1 and logs the reduction, and an equal
		// value is left alone.
		if (QualitySettings.masterTextureLimit < MasterTextureLimit)
		{
			QualitySettings.masterTextureLimit = MasterTextureLimit;
			Debug.Log("Reduced master texture quality level");
		}
		else if (QualitySettings.masterTextureLimit > MasterTextureLimit)
		{
			QualitySettings.masterTextureLimit = MasterTextureLimit;
			Debug.Log("Increased master texture quality level");
		}
	}
	
	private const long RAM_MEMORY_THRESHOLD = 1400000000;
	
	private static int MasterTextureLimit
	{
		get
		{
			switch (QualityLevel)
			{
			case QualityOption.Low	: return 1;
			default					: return 0;
			}
		}
	}
}
