/*
 * Each test gets a fresh game data folder from the field initializer, which xUnit runs before the
 * constructor starts the game state, and Dispose deletes it. Restart drops the cached PartsManager
 * so the next Instance reads the saved file, which stands in for a new run; the second test calls
 * it between steps to prove each change reached the file.
 */
using System;
using UnityEngine;
using Xunit;

// PartsManager's rules: parts unlock, count as new until displayed before a screen opened, and keep that
// progress in a file across runs until it is reset.
[Collection("Engine")]
public class PartsManagerTest : IDisposable
{
	readonly string m_dataPath = CoreScene.NewGame();

	public PartsManagerTest()
	{
		CoreScene.StartGameState();
	}

	public void Dispose()
	{
		CoreScene.Delete(m_dataPath);
	}

	// A new run of the program: the singleton is built again from the saved file.
	static PartsManager Restart()
	{
		CoreScene.Forget(typeof(PartsManager));
		return PartsManager.Instance;
	}

	[Fact]
	public void UnlockedPartIsNewUntilDisplayedBeforeTheScreenOpened()
	{
		var parts = PartsManager.Instance;
		Assert.False(parts.isPartLocked("XW_Core"));
		// The core starts unlocked yet is not new, and a still-locked wing is not new either.
		Assert.False(parts.isPartNew("XW_Core", DateTime.UtcNow));
		Assert.True(parts.isPartLocked("XW_L_Wing_03"));
		Assert.False(parts.isPartNew("XW_L_Wing_03", DateTime.UtcNow));
		Assert.DoesNotContain(parts.getAllUnlockedPartsOfType(ModelSegmentType.L_Wing), x => x.fileName == "XW_L_Wing_03");

		// A null part is accepted without throwing and adds nothing, as the later Single check on
		// the new parts shows.
		parts.unlockPart(null);
		parts.unlockPart(parts.partForName("XW_L_Wing_03"));
		var screenOpened = DateTime.UtcNow;
		Assert.False(parts.isPartLocked("XW_L_Wing_03"));
		Assert.Contains(parts.getAllUnlockedPartsOfType(ModelSegmentType.L_Wing), x => x.fileName == "XW_L_Wing_03");
		Assert.True(parts.isPartNew("XW_L_Wing_03", screenOpened));
		Assert.Single(parts.getAllNewParts());

		parts.markAsDisplayed(new[] { "XW_L_Wing_03" });
		// The display came after screenOpened, so that screen still counts the part as new; a time
		// after the display does not.
		Assert.True(parts.isPartNew("XW_L_Wing_03", screenOpened));
		Assert.False(parts.isPartNew("XW_L_Wing_03", DateTime.UtcNow.AddSeconds(1)));
		Assert.Empty(parts.getAllNewParts());
	}

	[Fact]
	public void ProgressIsKeptAcrossRunsUntilReset()
	{
		PartsManager.Instance.unlockPart(PartsManager.Instance.partForName("TIE_Gun_05"));
		PartsManager.Instance.unlockPart(PartsManager.Instance.partForName("Tie_Engine_06"));
		PartsManager.Instance.markAsDisplayed(new[] { "Tie_Engine_06" });

		var parts = Restart();
		Assert.False(parts.isPartLocked("TIE_Gun_05"));
		Assert.True(parts.isPartNew("TIE_Gun_05", DateTime.UtcNow));
		Assert.False(parts.isPartLocked("Tie_Engine_06"));
		Assert.False(parts.isPartNew("Tie_Engine_06", DateTime.UtcNow));

		parts.resetPartsProgress();
		Assert.True(parts.isPartLocked("TIE_Gun_05"));
		// Read through a fresh instance, so the reset was written to the file and not just held in
		// memory.
		Assert.True(Restart().isPartLocked("Tie_Engine_06"));

		Restart().unlockAllParts();
		Assert.False(Restart().isPartLocked("XW_Gun_06"));
	}
}
