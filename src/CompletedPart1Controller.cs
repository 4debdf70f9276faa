/*
 * Drives the first completed-mission screen: it types the mission's reward dialogue one letter at
 * a time with a typing sound, and spawns the character's minifig looping its happy animation next
 * to a hovering ship. A background tap sets a flag that makes the typing coroutine print the rest
 * of the message at once. Either way, the continue button appears and the typing sound stops when
 * typing ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CompletedPart1Controller : MonoBehaviour 
{
	public Text rewardDialogue;
	public ShipContainer shipContainer;
	public GameObject continueButton;
	public GameObject minifigSpawnPoint;

	private bool printAllText;
	private MinifigScript minifigScript;

	void Start ()
	{
		continueButton.SetActive(false);
	}

	public void setUpForMission(Mission mission)
	{
		SoundManager.instance.playSound(SoundEvent.AMBIENT_TYPING);
		rewardDialogue.text = string.Empty;
		StartCoroutine(typeText(mission.rewardDialogue));

		minifigScript = MinifigScript.spawnMinifigForCharacterAtSpawnPoint(mission.legoCharacter, minifigSpawnPoint);
		minifigScript.setUpForCompletedAnimations();

		// add ship
		shipContainer.spawnShip(mission.completedSpecification, 12f, false);
		shipContainer.startHovering();
	}

	private IEnumerator typeText(string message)
	{
		foreach (char letter in message.ToCharArray()) 
		{
			rewardDialogue.text += letter;

			// if print all text then break
			if(printAllText)
			{
				rewardDialogue.text = message;
				break;
			}

			// One letter every 0.025 s, so a 40-letter message takes about 1 s; the flag is only
			// checked after this wait, once the next letter has been added.
			yield return new WaitForSeconds (0.025f);
		}

		// show continue button
		continueButton.SetActive(true);
		stopTypingSound();
	}

	public void backgroundSelected()
	{
		// print all text
		printAllText = true;
		stopTypingSound();

	}

	private void stopTypingSound()
	{
		SoundManager.instance.stopSound(SoundEvent.AMBIENT_TYPING);
	}
}
