/*
 * Builds the fixed roster of characters as a new list on every call, one LegoCharacter per
 * LegoCharacterID. Each entry passes the ID, a display name, a second name string, a name that
 * matches the enum member, and an alignment of Good, Dark, Scum or empty. Each caller gets its own
 * list, so changing it does not affect later calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharactersFactory
{
	/// <summary>
	/// Returns 49 entries. Display names repeat, so entries should be looked up by ID or by the
	/// fourth argument, which is unique, rather than by display name.
	/// </summary>
	public static List<LegoCharacter> allCharacters ()
	{
		var tempArray = new List<LegoCharacter> ();
		tempArray.Add (new LegoCharacter(LegoCharacterID.AdmiralAckbar,	"Admiral Ackbar"	, "AdmiralAckbar"		, "AdmiralAckbar"		, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.AnakinSkywalker,	"Anakin Skywalker" 	, "AnakinSkywalker"		, "AnakinSkywalker"		, "Good"));
		// Several entries carry PLACE HOLDER or PLACE_HOLDER instead of real names, so code
		// reading these fields must not assume they are unique or ready to show.
		tempArray.Add (new LegoCharacter(LegoCharacterID.Astomech_1,		"PLACE HOLDER"		, "PLACE_HOLDER"		, "Astomech_1"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.BB8,				"BB-8"				, "BB8"					, "BB8"					, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.BobaFett,			"Boba Fett"			, "BobaFett"			, "BobaFett"			, "Scum"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.C3PO,				"C3PO"				, "C3PO"				, "C3PO"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.CaptainPhasma,		"Captain Phasma"	, "CaptainPhasma"		, "CaptainPhasma"		, "Dark"));
		// The second name string does not always match the enum name; here, and for ObieWanKenobi
		// and R2D2, it differs in case or spelling.
		tempArray.Add (new LegoCharacter(LegoCharacterID.Chewbacca,			"Chewbacca"			, "chewbacca"			, "Chewbacca"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.CloneTrooper,		"Clone Trooper"		, "CloneTrooper"		, "CloneTrooper"		, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.DarthVader,		"Darth Vader"		, "DarthVader"			, "DarthVader"			, "Dark"));
		// This entry has a real display name but PLACE_HOLDER as its second name, the reverse of
		// entries such as Hero_05.
		tempArray.Add (new LegoCharacter(LegoCharacterID.Dengar,			"Dengar"			, "PLACE_HOLDER"		, "Dengar"				, "Scum"));
		// This entry and the next share a display name; only the ID and the fourth argument tell
		// them apart.
		tempArray.Add (new LegoCharacter(LegoCharacterID.EmperorPalpatine_Era2, "Emperor Palatine", "EmperorPalpatine_Era2","EmperorPalpatine_Era2","Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.EmperorPalpatine,	"Emperor Palatine"  , "EmperorPalpatine"	, "EmperorPalpatine"	, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Finn,				"Finn"				, "Finn"				, "Finn"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.GangMember_1,		"Gang Member"		, "GangMember_1"		, "GangMember_1"		, "Scum"));
		// Like the two StormTrooper and two PoeDameron entries, the GangMember pair differs only
		// in ID and in the name strings.
		tempArray.Add (new LegoCharacter(LegoCharacterID.GangMember_2,		"Gang Member"		, "GangMember_2"		, "GangMember_2"		, "Scum"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.GrandMoffTarkin,	"PLACE HOLDER"		, "PLACE_HOLDER"		, "GrandMoffTarkin"		, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.HanSolo_old,		"Han Solo"			, "HanSolo_old"			, "HanSolo_old"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.HanSoloYoung,		"Han Solo"			, "HanSoloYoung"		, "HanSoloYoung"		, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Hero_05,			"PLACE HOLDER"		, "Hero_05"				, "Hero_05"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.ImperialCrew,		"Imperial Crew"		, "ImperialCrew"		, "ImperialCrew"		, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.JangoFett,			"Jango Fett"		, "JangoFett"			, "JangoFett"			, "Scum"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.JarJarBinks,		"Jar Jar Binks"		, "JarJarBinks"			, "JarJarBinks"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Jawa,				"Jawa"				, "Jawa"				, "Jawa"				, "Scum"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Kanaan,			"Kanaan"			, "Kanaan"				, "Kanaan"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.KyloRen,			"Kylo Ren"			, "KyloRen"				, "KyloRen"				, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.LeiaOld,			"Leia"				, "LeiaOld"				, "LeiaOld"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.LukeSkywalker,		"Luke Skywalker"	, "LukeSkywalker"		, "LukeSkywalker"		, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.MaceWindu,			"Mace Windu"		, "MaceWindu"			, "MaceWindu"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.MasterYoda,		"Yoda"				, "MasterYoda"			, "MasterYoda"			, "Good"));
		// The three MiniFig entries have an empty alignment; they are the only entries outside
		// Good, Dark and Scum.
		tempArray.Add (new LegoCharacter(LegoCharacterID.MiniFig_01,		"PLACE HOLDER"		, "PLACE_HOLDER"		, "MiniFig_01"			, ""));
		tempArray.Add (new LegoCharacter(LegoCharacterID.MiniFig_02,		"PLACE HOLDER"		, "PLACE_HOLDER"		, "MiniFig_02"			, ""));
		tempArray.Add (new LegoCharacter(LegoCharacterID.MiniFig_03,		"PLACE HOLDER"		, "PLACE_HOLDER"		, "MiniFig_03"			, ""));
		tempArray.Add (new LegoCharacter(LegoCharacterID.ObieWanKenobi,		"Obi-Wan Kenobi"	, "obi-wan"				, "ObieWanKenobi"		, "Good"));
		// This entry has a real second name but a PLACE HOLDER display name, as Hero_05 does.
		tempArray.Add (new LegoCharacter(LegoCharacterID.PirateGroundCrew,	"PLACE HOLDER"		, "PirateGroundCrew"	, "PirateGroundCrew"	, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.PirateTrooper,		"Pirate Trooper"	, "PirateTrooper"		, "PirateTrooper"		, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.PoeDameron_2,		"Poe Dameron"		, "PoeDameron_2"		, "PoeDameron_2"		, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.PoeDameron,		"Poe Dameron"		, "PoeDameron"			, "PoeDameron"			, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.R2D2,				"R2D2"				, "r2d2"				, "R2D2"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Rey,				"Rey"				, "Rey"					, "Rey"					, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.RogerBattleDroid,	"Battle Droid"		, "PLACE_HOLDER"		, "RogerBattleDroid"	, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.Sabine,			"Sabine"			, "PLACE_HOLDER"		, "Sabine"				, "Good"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.SithWitch,			"Sith Witch"		, "PLACE_HOLDER"		, "SithWitch"			, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.StormTrooper_1,	"Storm Trooper"		, "StormTrooper_1"		, "StormTrooper_1"		, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.StormTrooper_2,	"Storm Trooper"		, "StormTrooper_2"		, "StormTrooper_2"		, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.TieCrewman,		"Tie Crewman"		, "TieCrewman"			, "TieCrewman"			, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.TieOfficer,		"Tie Officer"		, "TieOfficer"			, "TieOfficer"			, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.TiePilot,			"Tie Pilot"			, "TiePilot"			, "TiePilot"			, "Dark"));
		tempArray.Add (new LegoCharacter(LegoCharacterID.XWingPilot,	    "X-wing Pilot"		, "XWingPilot"			, "XWingPilot"			, "Good"));
        // The list order is the order of the Add calls above; nothing sorts it.
        return tempArray;
	}
}
