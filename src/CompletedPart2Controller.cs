/*
 * Runs the second completed-mission screen. setUpForMission spawns the finished ship and hides the
 * canvas and continue button. It then builds one reward badge per reward, or a single
 * repeat-points badge if the reward was already given, and only then tells MissionsManager to give
 * the reward. performFlightAnimation starts the flyby. When the flight ends, flightCompleted shows
 * the canvas, staggers the badge animations and reveals the continue button after a delay scaled
 * by the reward count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CompletedPart2Controller : MonoBehaviour
{
	public ShipContainer shipContainer;
	public MissionsRewardBadge rewardBadgeOriginal;
	public Button continueButton;
	public Canvas part2Canvas;
	public Transform badgeContainer;
    public Animator generalAnimation;

	/// <summary>
	/// Set only on the first-reward path; the repeat path leaves it unchanged, which for a fresh
	/// component means 0.
	/// </summary>
	private int totalRewards;
	private List<MissionsRewardBadge> rewardBadges = new List<MissionsRewardBadge>();

	public void setUpForMission(Mission mission)
	{
		shipContainer.spawnShip(mission.completedSpecification, 12f, false);
		continueButton.gameObject.SetActive(false);
		part2Canvas.gameObject.SetActive(false);

		/**
		 * if the player didnt got the rewards yet then create the badges
		 * */
		if(!mission.givenReward)
		{
			// check how many rewards we have
			totalRewards = totalRewardsForMission(mission);

			// create points badge
			if(mission.rewardForce > 0)
			{
				createPointsRewardBadge(mission.rewardForce);
			}
			// R_Wing parts get no badge. The same test appears in totalRewardsForMission, so both
			// must change together or the button delay drifts from the badge count.
			if(mission.rewardPart1 != null && mission.rewardPart1.partType != ModelSegmentType.R_Wing)
			{
				createPartRewardBadge(mission.rewardPart1);
			}
			if(mission.rewardPart2 != null  && mission.rewardPart2.partType != ModelSegmentType.R_Wing)
			{
				createPartRewardBadge(mission.rewardPart2);
			}
			if(mission.rewardPart3 != null  && mission.rewardPart3.partType != ModelSegmentType.R_Wing)
			{
				createPartRewardBadge(mission.rewardPart3);
			}
			if(mission.rewardPart4 != null  && mission.rewardPart4.partType != ModelSegmentType.R_Wing)
			{
				createPartRewardBadge(mission.rewardPart4);
			}

			if(mission.missionType == Mission.MissionTypes.Replica)
			{
				createReplicaRewardBadge(mission);
			}
		}
		else
		{
			// A repeat completion shows only one badge, worth rewardForceRepeat points.
			MissionsRewardBadge badge = createRewardBadge();
			badge.setUpForPointsReward(mission.rewardForceRepeat);
		}

		// give the reward
		MissionsManager.Instance.giveRewardForMission(mission);
	}

	public void performFlightAnimation()
	{
		SoundManager.instance.playSound(SoundEvent.MISSIONBAY_COMPLETE_FLYBY);
		SoundManager.instance.playSound(SoundEvent.MISSIONBAY_COMPLETE_MUSIC);
		shipContainer.performMissionCompleteFlight();
	}

	public void flightCompleted()
	{
		part2Canvas.gameObject.SetActive(true);
        
        generalAnimation.SetTrigger("PlayAnimation");

		int rewardTimingDelay = 0;
		foreach(MissionsRewardBadge badge in rewardBadges)
		{
			// Each badge gets its index (0, 1, 2 and so on) as its delay argument, so the badges
			// animate in creation order: points first, then parts, then replica.
			StartCoroutine(badge.animateBadge(rewardTimingDelay));
			rewardTimingDelay ++;
		}
		SoundManager.instance.playSound(SoundEvent.MISSIONSBAY_MISSION_COMPLETE);
		// enable continue button with delay, so that the animation is first loaded
		StartCoroutine(animateContinueButton());
	}

	private void createPartRewardBadge(Part part)
	{
		MissionsRewardBadge badge = createRewardBadge();
		badge.setUpForPartReward(part);
	}

	private void createPointsRewardBadge(int points)
	{
		MissionsRewardBadge badge = createRewardBadge();
		badge.setUpForPointsReward(points);
	}

	private void createReplicaRewardBadge(Mission mission)
	{
		MissionsRewardBadge badge = createRewardBadge();
		badge.setUpForReplicaReward(mission);
	}

	private MissionsRewardBadge createRewardBadge()
	{
		// SetParent keeps the world transform by default, so the clone's local scale is reset to
		// one after parenting to match the container.
		MissionsRewardBadge newBadge = Instantiate(rewardBadgeOriginal);
		newBadge.transform.SetParent(badgeContainer);
		newBadge.GetComponent<RectTransform>().localScale = Vector3.one;
		rewardBadges.Add(newBadge);
		return newBadge;
	}

	private int totalRewardsForMission(Mission mission)
	{
		int totalBadges = 0;
		totalBadges += (mission.rewardPart1 != null && mission.rewardPart1.partType != ModelSegmentType.R_Wing) ? 1 : 0;
		totalBadges += (mission.rewardPart2 != null && mission.rewardPart2.partType != ModelSegmentType.R_Wing) ? 1 : 0;
		totalBadges += (mission.rewardPart3 != null && mission.rewardPart3.partType != ModelSegmentType.R_Wing) ? 1 : 0;
		totalBadges += (mission.rewardPart4 != null && mission.rewardPart4.partType != ModelSegmentType.R_Wing)? 1 : 0;
		totalBadges += mission.rewardForce > 0 ? 1 : 0 ; //for force
		totalBadges += mission.missionType == Mission.MissionTypes.Replica ? 1 : 0 ; //for replica
		return totalBadges;
	}

	public IEnumerator animateContinueButton()
	{
		// Example: force points plus two parts gives totalRewards 3, so the button appears after
		// 1.5 + 3 × 1.2 = 5.1 seconds.
		yield return new WaitForSeconds (1.5f + (totalRewards * 1.2f));
		continueButton.gameObject.SetActive(true);
	}
}
