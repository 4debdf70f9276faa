/*
 * Shows up to four colour-requirement bricks for a mission and builds a caption of the colour
 * names as the bricks land. displayColorObjectivesForMission sets each brick's sprite, counts the
 * non-NoColorRequired criteria, queues that many criteria starting from criterion 1, and drops
 * each used brick in from above with a staggered delay. Each drop's fade-in completion calls
 * updateColorCriteriaText, which appends the next queued name. When the queue empties, it asks
 * MissionsBuilderBriefing to show the buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MissionsBuilderBriefingBricks : MonoBehaviour
{

	public MissionsBuilderBriefing missionsBuilderBriefing;
	public Text colorCriteriaText;

	public Image brick1;
	public Image brick2;
	public Image brick3;
	public Image brick4;
	/// <summary>
	/// Seconds between drops; brick k starts after k * 0.5 s.
	/// </summary>
	private float brickAnimationSpacing = 0.5f;

	/// <summary>
	/// The layout grid has columns at -80, 0 and 80 and rows at 0 and 97; the position fields below
	/// are built from these static values.
	/// </summary>
	private static float midX = 0;
	private static float leftx = -80f;
	private static float rightX = 80f;
	private static float topY = 97f;
	private static float botY = 0;

	private Vector2 midBottomPosition = new Vector2(midX, botY);
	private Vector2 leftBottomPosition = new Vector2(leftx, botY);
	private Vector2 rightBottomPosition = new Vector2(rightX, botY);
	private Vector2 midTopPosition = new Vector2(midX, topY);
	private Vector2 leftTopPosition = new Vector2(leftx, topY);
	private Vector2 rightTopPosition = new Vector2(rightX, topY);

	/// <summary>
	/// A FIFO queue of colours waiting to be named; each completed brick animation removes one
	/// entry.
	/// </summary>
	private List<BrickColorCategory> colorCriterias = new List<BrickColorCategory>();

	public Sprite brickColorBlack;
	public Sprite brickColorBlue;
	public Sprite brickColorBrown;
	public Sprite brickColorGreen;
	public Sprite brickColorOrange;
	public Sprite brickColorPurple;
	public Sprite brickColorRed;
	public Sprite brickColorWhite;
	public Sprite brickColorYellow;
	public Sprite brickColorGrey;

	public void displayColorObjectivesForMission(Mission mission){

		gameObject.SetActive(true);

		// Set up bricks
		setSpriteOnBrick(this.brick1, mission.colorCriteria1);
		setSpriteOnBrick(this.brick2, mission.colorCriteria2);
		setSpriteOnBrick(this.brick3, mission.colorCriteria3);
		setSpriteOnBrick(this.brick4, mission.colorCriteria4);

		int numberOfColors = this.numberOfColorCriterias(mission);

		// hide / move bricks into place
		if(numberOfColors == 1){
			colorCriterias.Add(mission.colorCriteria1);
			animateBrickToPosition(brick1, midBottomPosition, brickAnimationSpacing * 1f);
			this.brick2.gameObject.SetActive(false);
			this.brick3.gameObject.SetActive(false);
			this.brick4.gameObject.SetActive(false);
		}

		if(numberOfColors == 2){
			colorCriterias.Add(mission.colorCriteria1);
			colorCriterias.Add(mission.colorCriteria2);
			animateBrickToPosition(brick1, leftBottomPosition, brickAnimationSpacing * 1f);
			animateBrickToPosition(brick2, rightBottomPosition, brickAnimationSpacing * 2f);
			this.brick3.gameObject.SetActive(false);
			this.brick4.gameObject.SetActive(false);
		}

		if(numberOfColors == 3){
			colorCriterias.Add(mission.colorCriteria1);
			colorCriterias.Add(mission.colorCriteria2);
			colorCriterias.Add(mission.colorCriteria3);
			animateBrickToPosition(brick1, leftBottomPosition, brickAnimationSpacing * 1f);
			animateBrickToPosition(brick2, rightBottomPosition, brickAnimationSpacing * 2f);
			animateBrickToPosition(brick3, midTopPosition, brickAnimationSpacing * 3f);
			this.brick4.gameObject.SetActive(false);
		}

		if(numberOfColors == 4){
			colorCriterias.Add(mission.colorCriteria1);
			colorCriterias.Add(mission.colorCriteria2);
			colorCriterias.Add(mission.colorCriteria3);
			colorCriterias.Add(mission.colorCriteria4);
			animateBrickToPosition(brick1, leftBottomPosition, brickAnimationSpacing * 1f);
			animateBrickToPosition(brick2, rightBottomPosition, brickAnimationSpacing * 2f);
			animateBrickToPosition(brick3, leftTopPosition, brickAnimationSpacing * 3f);
			animateBrickToPosition(brick4, rightTopPosition, brickAnimationSpacing * 4f);
		}


	}

	/// <summary>
	/// Appends the front colour name with a " + " separator, so the caption grows "RED", then "RED
	/// + BLUE"; the empty check comes after the removal, so the completion that takes the last
	/// entry triggers the buttons.
	/// </summary>
	void updateColorCriteriaText(){
		if(colorCriterias.Count > 0){
			string s = colorCriteriaText.text;
			s += s.Length > 0 ? " + " : string.Empty;
			s += BrickColorUtils.nameForBrickColorCategory(colorCriterias[0]).ToUpper();
			colorCriterias.RemoveAt(0);
			colorCriteriaText.text = s.ToUpper();
		}

		if(colorCriterias.Count == 0){
			this.missionsBuilderBriefing.animateContinueButton();	// show the continue button
		}
	}

	/// <summary>
	/// A category with no branch here leaves the brick's current sprite unchanged.
	/// </summary>
	void setSpriteOnBrick(Image brick, BrickColorCategory colorCriteria){
		if(colorCriteria == BrickColorCategory.Black){
			brick.sprite = this.brickColorBlack;
		}
			
		if(colorCriteria == BrickColorCategory.Blue){
			brick.sprite = this.brickColorBlue;
		}
			
		if(colorCriteria == BrickColorCategory.Brown){
			brick.sprite = this.brickColorBrown;
		}
			
		if(colorCriteria == BrickColorCategory.Green){
			brick.sprite = this.brickColorGreen;
		}
			
		if(colorCriteria == BrickColorCategory.Orange){
			brick.sprite = this.brickColorOrange;
		}
		if(colorCriteria == BrickColorCategory.Red){
			brick.sprite = this.brickColorRed;
		}
			
		if(colorCriteria == BrickColorCategory.White){
			brick.sprite = this.brickColorWhite;
		}
			
		if(colorCriteria == BrickColorCategory.Yellow){
			brick.sprite = this.brickColorYellow;
		}
		if(colorCriteria == BrickColorCategory.Grey){
			brick.sprite = this.brickColorGrey;
		}
	}

	/// <summary>
	/// Each slot is counted on its own, so any mix of filled slots adds to the total.
	/// </summary>
	private int numberOfColorCriterias(Mission mission){
		int numberOfColors = 0;
		numberOfColors += mission.colorCriteria1 != BrickColorCategory.NoColorRequired ? 1 : 0;
		numberOfColors += mission.colorCriteria2 != BrickColorCategory.NoColorRequired ? 1 : 0;
		numberOfColors += mission.colorCriteria3 != BrickColorCategory.NoColorRequired ? 1 : 0;
		numberOfColors += mission.colorCriteria4 != BrickColorCategory.NoColorRequired ? 1 : 0;

		return numberOfColors;
	}

	void animateBrickToPosition(Image brick, Vector2 position, float delay){
		// The brick fades out over 0.1 s and jumps 3000 units above its target; after the delay it
		// moves down and fades in over 0.5 s, and the fade-in's completion advances the caption.
		LeanTween.alpha(brick.rectTransform, 0, 0.1f);
		brick.rectTransform.anchoredPosition = new Vector2(position.x, position.y + 3000);

		LeanTween.move(brick.rectTransform, position, 0.5f).setEase(LeanTweenType.easeInQuad).setDelay(delay);
		LeanTween.alpha(brick.rectTransform, 1, 0.5f).setEase(LeanTweenType.easeInQuad).setDelay(delay).setOnComplete(updateColorCriteriaText);
	}




}
