/*
 * Runs the two-step mission-completed screen. Both parts are set up with the current mission, but
 * only part 1 is shown at first. Continuing swaps to part 2, starts its flight animation and
 * cross-fades the ship ambience into space ambience over 0.25 s. The second continue loads the
 * hangar after 0.8 s.
 */
using UnityEngine;

public class MissionsCompletedController : MonoBehaviour 
{
	public CompletedPart1Controller part1;
	public CompletedPart2Controller part2;

	Mission mission;

	public void Start()
	{
		mission = GameStateManager.instance.currentMission;

		part1.setUpForMission(mission);
		part2.setUpForMission(mission);

		part2.gameObject.SetActive(false);

		part1.gameObject.SetActive(true);
	}

	public void part1ContinueSelected()
	{
		part1.gameObject.SetActive(false);
		part2.gameObject.SetActive(true);

		part2.performFlightAnimation();

		SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_AMBIENT, 0.25f);
		SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_SHIP_AMBIENT, 0.25f);

		SoundManager.instance.fadeIn(SoundEvent.MISSIONSBAY_SPACE, 0.25f);

	}

	public void part2ContinueSelected()
	{
		GameStateManager.instance.loadSceneDelayed(Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, 0.8f);
	}
		

}
