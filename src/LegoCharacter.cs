/*
 * Describes one character: its ID, portrait and minifig resource names, a good/dark side label and
 * an optional unlock time. The display name is looked up by ID in a static localization table and
 * translated on each read, and the portrait is loaded from Resources on each read. Equality is by
 * ID only, which is how saved entries are matched back to factory characters. Sorting puts locked
 * characters before unlocked ones, with the newest unlock first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LegoCharacter: IEquatable<LegoCharacter>, IComparable<LegoCharacter>
{
    /// <summary>
    /// Maps each ID to a localization key that is passed to LocalizationManager. Several IDs share
    /// a key, and some map to the literal "none", which is passed to Translate like any other key.
    /// </summary>
    public static Dictionary<LegoCharacterID, string> characterLocalization = new Dictionary<LegoCharacterID, string>()
    {
        { LegoCharacterID.AWingPilot, "CHARACTERS/AWINGPILOT"},
        { LegoCharacterID.AdmiralAckbar, "CHARACTERS/ADMIRALACKBAR"},
        { LegoCharacterID.AnakinSkywalker, "CHARACTERS/ANAKIN"},
        { LegoCharacterID.Astomech_1, "none"},
        { LegoCharacterID.BB8, "CHARACTERS/BB8"},
        { LegoCharacterID.BobaFett, "CHARACTERS/BOBAFETT"},
        { LegoCharacterID.C3PO, "CHARACTERS/C3PO"},
        { LegoCharacterID.CaptainPhasma, "CHARACTERS/CAPTAINPHASMA"},
        { LegoCharacterID.Chewbacca, "CHARACTERS/CHEWBACCA"},
        { LegoCharacterID.CloneTrooper, "CHARACTERS/CLONETROOPER"},
        { LegoCharacterID.DarthVader, "CHARACTERS/DARTHVADER"},
        { LegoCharacterID.Dengar, "CHARACTERS/DENGAR"},
        { LegoCharacterID.EmperorPalpatine_Era2, "CHARACTERS/EMPERORPALATINE"},
        { LegoCharacterID.EmperorPalpatine, "CHARACTERS/EMPERORPALATINE"},
        { LegoCharacterID.Finn, "CHARACTERS/FINN"},
        { LegoCharacterID.GangMember_1, "CHARACTERS/GANGMEMBER"},
        { LegoCharacterID.GangMember_2, "CHARACTERS/GANGMEMBER"},
        { LegoCharacterID.GrandMoffTarkin, "none"},
        { LegoCharacterID.HanSolo_old, "CHARACTERS/HANSOLO"},
        { LegoCharacterID.HanSoloYoung, "CHARACTERS/HANSOLO"},
        { LegoCharacterID.Hero_05, "none"},
        { LegoCharacterID.ImperialCrew, "CHARACTERS/IMPERIALCREW"},
        { LegoCharacterID.JangoFett, "CHARACTERS/JANGOFETT"},
        { LegoCharacterID.JarJarBinks, "CHARACTERS/JARJARBINKS"},
        { LegoCharacterID.Jawa, "CHARACTERS/JAWA"},
        { LegoCharacterID.Kanaan, "CHARACTERS/KANAAN"},
        { LegoCharacterID.KyloRen, "CHARACTERS/KYLOREN"},
        { LegoCharacterID.LeiaOld, "CHARACTERS/LEIA"},
        { LegoCharacterID.LukeSkywalker, "CHARACTERS/LUKE"},
        { LegoCharacterID.MaceWindu, "CHARACTERS/MACEWINDU"},
        { LegoCharacterID.MasterYoda, "CHARACTERS/MASTERYODA"},
        { LegoCharacterID.MiniFig_01, "none"},
        { LegoCharacterID.MiniFig_02, "none"},
        { LegoCharacterID.MiniFig_03, "none"},
        { LegoCharacterID.ObieWanKenobi, "CHARACTERS/OBIWAN"},
        { LegoCharacterID.PirateGroundCrew, "none"},
        { LegoCharacterID.PirateTrooper, "CHARACTERS/PIRATETROOPER"},
        { LegoCharacterID.PoeDameron_2, "CHARACTERS/POEDAMERON"},
        { LegoCharacterID.PoeDameron, "CHARACTERS/POEDAMERON"},
        { LegoCharacterID.R2D2, "CHARACTERS/R2D2"},
        { LegoCharacterID.Rey, "CHARACTERS/REY"},
        { LegoCharacterID.RogerBattleDroid, "CHARACTERS/BATTLEDROID"},
        { LegoCharacterID.Sabine, "CHARACTERS/SABINE"},
        { LegoCharacterID.SithWitch, "CHARACTERS/SITHWITCH"},
        { LegoCharacterID.StormTrooper_1, "CHARACTERS/STROMTROOPER"},
        { LegoCharacterID.StormTrooper_2, "CHARACTERS/STROMTROOPER"},
        { LegoCharacterID.TieCrewman, "CHARACTERS/TIECREWMAN"},
        { LegoCharacterID.TieOfficer, "CHARACTERS/TIEOFFICER"},
        { LegoCharacterID.TiePilot, "CHARACTERS/TIEPILOT"},
        { LegoCharacterID.XWingPilot, "CHARACTERS/XWINGPILOT"},
    };

    private string _characterName;

    public LegoCharacterID characterID
    {
        get; private set;
    }

    public string characterSpriteFileName
    {
        get; private set;
    }

    public string characterMiniFigFileName
    {
        get; private set;
    }

    public string characterGoodDark
	{
		get; private set;
	}
    
    /// <summary>
    /// Portrait folder under Resources; characterSprite appends characterSpriteFileName to it.
    /// </summary>
    private string basePath = "Characters/Portraits/";

	public DateTime? unlockedAt
	{
		get; private set;
	}

	/// <summary>
	/// Not cached: every read calls Resources.Load again with the current file name.
	/// </summary>
	public Sprite characterSprite
	{
		get{ return loadSpriteFromFileName(characterSpriteFileName);}
	}

    public LegoCharacter(LegoCharacterID characterID, string characterName, string characterSpriteFileName, string characterMiniFigFileName, string characterGoodDark)
    {
        this.characterID = characterID;
        this.characterName = characterName;
        this.characterSpriteFileName = characterSpriteFileName;
        this.characterMiniFigFileName = characterMiniFigFileName;
        this.characterGoodDark = characterGoodDark;
		this.unlockedAt = null;
    }

    /// <summary>
    /// Leaves every property at its default, with unlockedAt null, meaning locked.
    /// </summary>
    public LegoCharacter()
    {
    }

	private Sprite loadSpriteFromFileName(string fileName)
	{
		return Resources.Load<Sprite>(basePath + fileName);
    }

	/// <summary>
	/// Stamps the current local time once; later calls keep the first timestamp.
	/// </summary>
	public void unlockCharacter()
	{
		// only do this if we havent unlocked
		if(unlockedAt == null)
		{
			this.unlockedAt = DateTime.Now;
		}
	}

	/// <summary>
	/// Used when merging saved data; like unlockCharacter, it never overwrites an existing date.
	/// </summary>
	public void unlockCharacterAt(DateTime date)
	{
		// only do this if we havent unlocked
		if(unlockedAt == null)
		{
			this.unlockedAt = date;
		}
	}

    public string characterName
    {

        // Returns the translation of the table key for characterID, or an empty string when the ID
        // has no entry.
        get
        {

            if (characterLocalization.ContainsKey(characterID))
            {
                return LocalizationManager.Instance.Translate(characterLocalization[characterID]);
            }

            return string.Empty;
        }
        set { _characterName = value; }
    }

    public bool Equals(LegoCharacter other)
    {
        // Only characterID counts, so two objects with different unlock dates are still equal.
        return other.characterID.Equals(this.characterID);
    }

    public override string ToString()
    {
        return "Name: " + characterName + " ID: " + characterID;
    }

    /// <summary>
    /// Locked sorts before unlocked. Among unlocked characters, the arguments to DateTime.Compare
    /// are swapped, so later dates come first. Example: this unlocked at 10:00 and other at 11:00
    /// gives Compare(11:00, 10:00) &gt; 0, which places this after other.
    /// </summary>
    public int CompareTo(LegoCharacter other)
    {
        //null means last
        if (other == null)
            return 1;

        //first sort by unlocked dates
        if (other.unlockedAt == null && this.unlockedAt != null)
        {
            return 1;
        }
        if (this.unlockedAt == null && other.unlockedAt != null)
        {
            return -1;
        }
        if (other.unlockedAt == null && this.unlockedAt == null)
        {
            return 0;
        }
        return DateTime.Compare(other.unlockedAt.Value, this.unlockedAt.Value);
    }

    public bool isGoodSide()
    {
		// Exact, case-sensitive match on "Good"; any other label counts as not good.
		return characterGoodDark.Equals("Good");
    }
}
