/*
 * Mission holds one mission's fixed definition and the player's progress on it. The fixed part is
 * era, type, character, dialogue text, rewards, four color criteria, threshold and max pairs for
 * four stats, and a starting model. The constructor sets it once, and private setters keep it
 * fixed afterwards. Progress lives in three flags and a completed model, changed only by the
 * public setter methods. Dialogue is stored raw and translated on each read, and equality looks
 * only at era and mission number.
 */
using System;
using System.Collections.Generic;

using LinqTools;


/// <summary>
/// This is a missiondescription of an Mission.
/// Contains also the current state of the mission.
/// True if the character has won the mission yet.
/// </summary>
public class Mission : System.IEquatable<Mission>
{

    /// <summary>
    /// Possible Eras.
    /// </summary>
    public enum Eras
    {
        /// <summary>
        /// Values start at 1, so default(Eras), which is 0, matches no named era.
        /// </summary>
        Era1 = 1,
        Era2 = 2,
        Era3 = 3,
        Era4 = 4
    }


    public enum MissionTypes
    {
        CharactersWithShip_CustomizeShip,
        CharactersWithShip_FixShip,
        CharactersWithoutShip_FreeBuild,
        CharactersWithoutShip_ConstraintBased,
        Replica
    }

    /// <summary>
    /// Different difficultyStates.
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Medium,
        Hard
    }

    /// <summary>
    /// Every instance gets 50 here, and the constructor's rewardForce argument does not change it.
    /// </summary>
    public readonly int rewardForceRepeat = 50;

	private string _missionDialogue;
	private string _rewardDialogue;

    /// <summary>
    /// Only the first seven parameters are required, and the rest default to zero, null or NONE.
    /// Positional callers must pass the stat pairs in parameter order: fire power, maneuver, speed,
    /// size. The progress flags start false and completedSpecification starts null.
    /// </summary>
    public Mission(
        int missionNumber, 
        Eras era, 
		MissionTypes missionType,
		LegoCharacter legoCharacter, 
		string missionDialogue, 
		string rewardDialogue,
        Difficulty missionDifficulty,
        int rewardForce = 0,
        Part rewardPart1 = null, 
        Part rewardPart2 = null, 
        Part rewardPart3 = null, 
        Part rewardPart4 = null,
        BrickColorCategory colorCriteria1 = BrickColorCategory.NONE,
        BrickColorCategory colorCriteria2 = BrickColorCategory.NONE,
        BrickColorCategory colorCriteria3 = BrickColorCategory.NONE,
        BrickColorCategory colorCriteria4 = BrickColorCategory.NONE,
        float firePowerThreshold = 0,
        float firePowerMaxValue = 0,
        float maneuverThreshold = 0,
        float maneuverMaxValue = 0,
        float speedThreshold = 0,
        float speedMaxValue = 0,
        float sizeThreshold = 0,
        float sizeMaxValue = 0,
        ModelSpecification startSpecification = null
    )
    {
        this.missionNumber = missionNumber;
        this.era = era;
        this.missionType = missionType;
        this.legoCharacter = legoCharacter;
        // The private setter stores the untranslated text in _missionDialogue, so translation
        // happens only when the property is read.
        this.missionDialogue = missionDialogue;
        this.rewardDialogue = rewardDialogue;
        this.missionDifficulty = missionDifficulty;

        this.rewardForce = rewardForce;
        this.rewardPart1 = rewardPart1;
        this.rewardPart2 = rewardPart2;
        this.rewardPart3 = rewardPart3;
        this.rewardPart4 = rewardPart4;

        this.colorCriteria1 = colorCriteria1;
        this.colorCriteria2 = colorCriteria2;
        this.colorCriteria3 = colorCriteria3;
        this.colorCriteria4 = colorCriteria4;

        this.firePowerThreshold = firePowerThreshold;
        this.firePowerMaxValue = firePowerMaxValue;
        this.maneuverThreshold = maneuverThreshold;
        this.maneuverMaxValue = maneuverMaxValue;
        this.speedThreshold = speedThreshold;
        this.speedMaxValue = speedMaxValue;
        this.sizeThreshold = sizeThreshold;
        this.sizeMaxValue = sizeMaxValue;

        this.startSpecification = startSpecification;
    }


	// Properties
    public int missionNumber { get; private set; }

    public Eras era { get; private set; }

    public MissionTypes missionType
    {
        get;
        private set;
    }

    public LegoCharacter legoCharacter { get; private set; }
    public string missionDialogue
	{
		get
		{
			// The text is translated on every read, so what callers see follows
			// LocalizationManager's state at that moment rather than at construction.
			return LocalizationManager.Instance.Translate(_missionDialogue);
		}
		private set
		{
			_missionDialogue = value;
		}
	}
    
	public string rewardDialogue
	{
		get
		{
			return LocalizationManager.Instance.Translate(_rewardDialogue);
		}
		private set
		{
			_rewardDialogue = value;
		}
	}


    public int rewardForce { get; private set; }
    public Part rewardPart1 { get; private set; }
    public Part rewardPart2 { get; private set; }
    public Part rewardPart3 { get; private set; }
    public Part rewardPart4 { get; private set; }

    /// <summary>
    /// A fresh array is built on each access and null slots are dropped. For example, with only
    /// rewardPart1 and rewardPart3 set, it yields two parts in that order; with none set, it yields
    /// an empty sequence.
    /// </summary>
    public IEnumerable<Part> RewardParts =>
        new Part[] { rewardPart1, rewardPart2, rewardPart3, rewardPart4 }.Where(x => x != null);

    public BrickColorCategory colorCriteria1 { get; private set; }
    public BrickColorCategory colorCriteria2 { get; private set; }
    public BrickColorCategory colorCriteria3 { get; private set; }
    public BrickColorCategory colorCriteria4 { get; private set; }

    /// <summary>
    /// Each stat has a threshold and max value pair, and both are 0 when the constructor was not
    /// given them.
    /// </summary>
    public float maneuverThreshold { get; private set; }
    public float maneuverMaxValue { get; private set; }
    public float speedThreshold { get; private set; }
    public float speedMaxValue { get; private set; }
    public float firePowerThreshold { get; private set; }
    public float firePowerMaxValue { get; private set; }
    public float sizeThreshold { get; private set; }
    public float sizeMaxValue { get; private set; }

    public ModelSpecification startSpecification { get; private set; }

    public Difficulty missionDifficulty { get; private set; }

    public ModelSpecification completedSpecification { get; private set; }

    /// <summary>
    /// In this class these flags are only ever set to true; nothing resets them.
    /// </summary>
    public bool completed { get; private set; }
    public bool unlocked { get; private set; }
    public bool givenReward { get; private set; }


    /// <summary>
    /// Sets the completed to true and sets the modelSpec the player created.
    /// </summary>
    /// <param name="modelSpecification"></param>
    public void completedMissionWithShip(ModelSpecification modelSpecification)
    {
        // Calling this again replaces the earlier completed model with the new one.
        this.completed = true;
        this.completedSpecification = modelSpecification;
    }

    public void setUnlocked()
    {
        this.unlocked = true;
    }

    public void setGiveReward()
    {
        this.givenReward = true;
    }

    /// <summary>
    /// Completed Mission without ModelSpecification. (for Mission without images)
    /// </summary>
    public void setCompleted()
    {
        // completedSpecification is left as it was, which is null unless completedMissionWithShip
        // ran before.
        this.completed = true;
    }

    /// <summary>
    /// Two missions with the same era and missionNumber are equal even if their type, character or
    /// rewards differ.
    /// </summary>
    public bool Equals(Mission other)
    {
        if (other == null)
        {
            return false;
        }
        return other.era == this.era && this.missionNumber == other.missionNumber;
    }

    public override string ToString()
    {
        // This reads legoCharacter's file name directly, so a mission built with a null character
        // throws here.
        return "Nr: " + this.missionNumber + " tpye: " + this.missionType + " Char: " + this.legoCharacter.characterMiniFigFileName + " completed: " + this.completed;
    }

}
