/*
 * One game state sets four flags, a restart on the same data folder reads them back, and a second
 * restart shows that clearing a flag is kept as well.
 */
using UnityEngine;
using Xunit;

// Job 2: the first-run progress flags set through the GameStateManager survive a restart of the game.
[Collection("Engine")]
public class ProgressFlagsTest
{
	[Fact]
	public void FlagsSetInOneRunAreReadInTheNext()
	{
		string data = CoreScene.NewGame();
		GameStateManager state = CoreScene.StartGameState();
		Assert.False(state.isDroidAssembled());
		Assert.False(state.hasCreatedShip());
		state.setDroidAssebled(true);
		state.setCreatedShip(true);
		state.setVisitTunnelTest(true);
		// Set to false explicitly, so a stored false must also read back false.
		state.setVisitMissionBay(false);
		EngineHost.Step();

		CoreScene.Restart(data);
		state = CoreScene.StartGameState();
		Assert.True(state.isDroidAssembled());
		Assert.True(state.hasCreatedShip());
		Assert.True(state.hasVisitTunnelTest());
		Assert.False(state.hasVisitMissionBay());

		state.setDroidAssebled(false);
		CoreScene.Restart(data);
		Assert.False(CoreScene.StartGameState().isDroidAssembled());
		CoreScene.Delete(data);
	}
}
