/*
 * Builds the game's mission catalogue as three hard-coded lists, one per era, with no file,
 * network or saved data read along the way. Each era method makes a new list and adds Mission
 * objects in ascending id order, then returns it. Characters and parts are looked up through the
 * CharactersManager and PartsManager singletons, and ship layouts are parsed from inline JSON with
 * ModelSpecification.FromJson. All of this happens inside the call, so both managers must be ready
 * before any era method runs. The class holds no state, so the three methods can be called in any
 * order and as often as needed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Holds no fields. All of its work is in the three static era methods, so callers never need an
/// instance.
/// </summary>
public class MissionsFactory {

	/// <summary>
	/// Empty constructor. Nothing here sets up the static methods, and they do not depend on it.
	/// </summary>
	public MissionsFactory () {

	}

    /// <summary>
    /// Returns the ten Era1 missions. Every call resolves characters and parts again and re-parses
    /// each model string, so the list reflects the managers' state at the moment of the call.
    /// </summary>
    public static List<Mission> missionsForEra1() {
        // A new list is made on each call and handed to the caller. Changing the returned list has
        // no effect on what later calls return.
        List<Mission> missions = new List<Mission>();

        // Argument order for every entry: id, era, mission type, character, dialogue key, reward
        // key, difficulty, an integer (3000 here), four part slots, four BrickColorCategory slots,
        // eight floats, then a model or null. This Replica sets no parts, colours or floats. Its
        // JSON tree has a Core node with Model, a Connectors map of named sockets to child nodes,
        // and an optional Palette, plus a top-level rotation with x, y, z and w. In this palette,
        // Mat 4's SavedColor differs from its OriginalColor.
        missions.Add (new Mission (1, Mission.Eras.Era1, Mission.MissionTypes.Replica, CharactersManager.Instance.characterForID (LegoCharacterID.ObieWanKenobi), "MISSION/DIALOGUE1", "MISSION/REWARD1", Mission.Difficulty.Hard, 3000, null, null, null, null, BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, 
            ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\",\"Palette\":[]},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"OB1_Engine\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Tie_Gun\",\"Palette\":[]},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"Tie_Gun\",\"Palette\":[]},\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\",\"Palette\":[]},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]}},\"Model\":\"OB1_L_Wing\",\"Palette\":[]},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\",\"Palette\":[]},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]}},\"Model\":\"OB1_R_Wing\",\"Palette\":[]}},\"Model\":\"OB1_Core\",\"Palette\":[{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"SavedColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255}},{\"MaterialName\":\"Mat 2\",\"OriginalColor\":{\"r\":84,\"g\":84,\"b\":84,\"a\":255},\"SavedColor\":{\"r\":83,\"g\":83,\"b\":83,\"a\":255}},{\"MaterialName\":\"Mat 3\",\"OriginalColor\":{\"r\":30,\"g\":30,\"b\":30,\"a\":255},\"SavedColor\":{\"r\":23,\"g\":23,\"b\":23,\"a\":255}},{\"MaterialName\":\"Mat 4\",\"OriginalColor\":{\"r\":0,\"g\":76,\"b\":138,\"a\":255},\"SavedColor\":{\"r\":110,\"g\":13,\"b\":14,\"a\":255}}]},\"rotation\":{\"x\":0.387041836977005,\"y\":0.871452271938324,\"z\":0.0937067270278931,\"w\":0.286336719989777}}")));
        // Read the eight floats as four pairs. Here only the first pair is set, to 6f and 10f; the
        // other pairs stay 0f, 0f. In this file, every non-zero first value in a pair is followed
        // by 10f. The two gun parts fill part slots 1 and 2, while this model's core lists only
        // engine and wing sockets.
        missions.Add (new Mission (2, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.ObieWanKenobi), "MISSION/DIALOGUE2", "MISSION/REWARD2", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_Gun_02"), PartsManager.Instance.partForName("OB1_Gun_05"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            6f,
            10f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, 
            ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"}},\"Model\":\"OB1_L_Wing\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"}},\"Model\":\"OB1_R_Wing\"}},\"Model\":\"OB1_Core\"},\"rotation\":{\"x\":-0.0906570181250572,\"y\":0.80498880147934,\"z\":-0.429307758808136,\"w\":0.399336099624634}}")
            ));
        // This FixShip sets three parts (engine, left wing, right wing) and three float pairs:
        // (2f, 10f), (4f, 10f), (4f, 10f). Its model lists only a left wing and "Connector_Engine
        // 1" under the core. Sockets with nothing in them are left out of the Connectors map
        // instead of being given empty nodes.
        missions.Add (new Mission (3, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.ObieWanKenobi), "MISSION/DIALOGUE3", "MISSION/REWARD3", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_Engine_02"), PartsManager.Instance.partForName("OB1_L_Wing_02"), PartsManager.Instance.partForName("OB1_R_Wing_02"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            2f,
            10f,
            4f,
            10f,
            4f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"OB1_L_Wing\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"}},\"Model\":\"OB1_Core\"},\"rotation\":{\"x\":0.093794159591198,\"y\":0.743742287158966,\"z\":-0.213078141212463,\"w\":0.626616239547729}}")));
        // Part slots are positional, so slot 2 is passed as null to keep the wing parts in slots 1
        // and 3. Missions 19, 24, 27, 30, 38 and 49 use the same layout. The only constraint set
        // here is Yellow in the first colour slot; all float pairs are zero.
        missions.Add (new Mission (4, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.MaceWindu), "MISSION/DIALOGUE4", "MISSION/REWARD4", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_L_Wing_04"), null, PartsManager.Instance.partForName("OB1_R_Wing_04"), null,
            BrickColorCategory.Yellow,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"},\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"}},\"Model\":\"OB1_L_Wing\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"}},\"Model\":\"OB1_R_Wing\"}},\"Model\":\"OB1_Core\"},\"rotation\":{\"x\":-0.0700752660632133,\"y\":0.855630278587341,\"z\":-0.269815862178802,\"w\":0.436102986335754}}")));
        // In every CharactersWithoutShip entry in this file, the model argument is null. Replica
        // and CharactersWithShip entries always pass a parsed model. This FreeBuild leaves parts,
        // colours and floats at their empty values.
        missions.Add (new Mission (5, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.MasterYoda), "MISSION/DIALOGUE5", "MISSION/REWARD5", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Same settings as mission 5 apart from the id, the character and the two text keys, which
        // end in the mission id.
        missions.Add (new Mission (6, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.EmperorPalpatine), "MISSION/DIALOGUE6", "MISSION/REWARD6", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // This ConstraintBased entry takes parts from two families (Pirate and TIE) in slots 1 and
        // 2. Only the first float pair is set: 8f with 10f.
        missions.Add (new Mission (7, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.JarJarBinks), "MISSION/DIALOGUE7", "MISSION/REWARD7", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_Gun_05"), PartsManager.Instance.partForName("TIE_Gun_05"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            8f,
            10f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Wing parts sit in slots 1 and 3. Only the fourth float pair is used: 7f with 10f. The
        // first three pairs stay at 0f, 0f.
        missions.Add (new Mission (9, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.Chewbacca), "MISSION/DIALOGUE9", "MISSION/REWARD9", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_L_Wing_05"), null, PartsManager.Instance.partForName("Pirate_R_Wing_05"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            7f,
            10f, null
            ));
        // Default FreeBuild: no parts, no colours, all floats zero, null model. It matches
        // missions 5 and 6 except for the id, character and keys.
        missions.Add (new Mission (10, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.CloneTrooper), "MISSION/DIALOGUE10", "MISSION/REWARD10", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // With no parts given, the only constraints are two colour categories, Blue then Yellow.
        // In every entry here, colour slots are filled from the first slot onward, with NONE after
        // the last one used. This model's wing nodes each hold a Pirate_Gun under an OB1 wing.
        missions.Add (new Mission (11, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.AnakinSkywalker), "MISSION/DIALOGUE11", "MISSION/REWARD11", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.Blue,
            BrickColorCategory.Yellow,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"},\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Pirate_Gun\"}},\"Model\":\"OB1_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Flap\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Pirate_Gun\"}},\"Model\":\"OB1_R_Wing\"}},\"Model\":\"OB1_Core\"},\"rotation\":{\"x\":0.132445156574249,\"y\":0.654596984386444,\"z\":-0.0305837616324425,\"w\":0.743657052516937}}")));

        // The list now has ten missions, from id 1 to id 11, with id 8 not used in this era.
        return missions;
    }
		
    /// <summary>
    /// Returns the seventeen Era2 missions, ids 12 to 28 with no gaps. It depends on the two
    /// managers and on FromJson in the same way as the Era1 method.
    /// </summary>
    public static List<Mission> missionsForEra2() {
        // New list on each call, as in the other era methods.
        List<Mission> missions = new List<Mission>();

	    // This Replica is Medium but carries 3000. The integer argument is set per entry and does
	    // not follow from difficulty: mission 13 is Medium with 1000 and mission 20 is Easy with
	    // 2000. The escape-pod core has four engine sockets, "Connector_Engine" through
	    // "Connector_Engine 3". Mission 15 uses the identical string, parsed by its own FromJson
	    // call.
	    missions.Add (new Mission (12, Mission.Eras.Era2, Mission.MissionTypes.Replica, CharactersManager.Instance.characterForID (LegoCharacterID.C3PO), "MISSION/DIALOGUE12", "MISSION/REWARD12", Mission.Difficulty.Medium, 3000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 2\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 3\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"}},\"Model\":\"EscapePod_Core\"},\"rotation\":{\"x\":-0.374036848545074,\"y\":-0.552367329597473,\"z\":0.720873057842255,\"w\":-0.187959745526314}}")));
        // The model is a core whose Connectors map is empty, so nothing is attached to it. Three
        // parts fill slots 1 to 3. Only the second float pair is set: 4f with 10f. Difficulty is
        // Medium with an integer of 1000.
        missions.Add (new Mission (13, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.C3PO), "MISSION/DIALOGUE13", "MISSION/REWARD13", Mission.Difficulty.Medium, 1000, PartsManager.Instance.partForName("EscapePod_L_Wing_05"), PartsManager.Instance.partForName("EscapePod_Engine_05"), PartsManager.Instance.partForName("EscapePod_R_Wing_05"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f,
            0f,
            0f,
            ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"EscapePod_Core_Connectors\"},\"rotation\":{\"x\":0.0694744661450386,\"y\":-0.879712641239166,\"z\":0.0412096083164215,\"w\":-0.468594461679459}}")));
        // A single engine part goes in slot 1. The third float pair is set to 4f with 10f. The
        // model is a bare EscapePod_Core; its rotation values repeat exactly in mission 27.
        missions.Add (new Mission (14, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.C3PO), "MISSION/DIALOGUE14", "MISSION/REWARD14", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("EscapePod_Engine_04"), null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f,
            ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"EscapePod_Core\"},\"rotation\":{\"x\":0.0768863931298256,\"y\":-0.800271153450012,\"z\":0.0745946168899536,\"w\":-0.589991748332977}}")));
        // Same model JSON as mission 12, but this entry is CustomizeShip with colour constraints
        // White then Blue and no parts. Editing one of the two strings leaves the other unchanged.
        missions.Add (new Mission (15, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.C3PO), "MISSION/DIALOGUE15", "MISSION/REWARD15", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.White,
            BrickColorCategory.Blue,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 2\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 3\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"}},\"Model\":\"EscapePod_Core\"},\"rotation\":{\"x\":-0.374036848545074,\"y\":-0.552367329597473,\"z\":0.720873057842255,\"w\":-0.187959745526314}}")));
        // Parts from two families (OB1 engine, Pirate gun) with float pairs 1 and 3 both set to 6f
        // with 10f. No model is passed because the type is CharactersWithoutShip.
        missions.Add (new Mission (16, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.BobaFett), "MISSION/DIALOGUE16", "MISSION/REWARD16", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_Engine_03"), PartsManager.Instance.partForName("Pirate_Gun_06"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            6f,
            10f,
            0f,
            0f,
            6f,
            10f,
            0f,
            0f, null
            ));
        // The only constraint is Green in the first colour slot. Parts and floats are empty.
        missions.Add (new Mission (17, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.BobaFett), "MISSION/DIALOGUE17", "MISSION/REWARD17", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.Green,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Default FreeBuild with Master Yoda, who also gives mission 19 in this era and mission 5
        // in Era1.
        missions.Add (new Mission (18, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.MasterYoda), "MISSION/DIALOGUE18", "MISSION/REWARD18", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Wing parts in slots 1 and 3. Float pairs 2 and 3 are each set to 4f with 10f.
        missions.Add (new Mission (19, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.MasterYoda), "MISSION/DIALOGUE19", "MISSION/REWARD19", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_L_Wing_03"), null, PartsManager.Instance.partForName("OB1_R_Wing_03"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            4f,
            10f,
            0f,
            0f, null
            ));
        // Easy difficulty with an integer of 2000. The model's core has two left and two right
        // wing sockets, filled by XW and Pirate wings. The extra sockets are named
        // "Connector_L_Wing_2" and "Connector_R_Wing_2", a different suffix style from the
        // space-number names elsewhere. The first float pair is set to 3f with 10f.
        missions.Add (new Mission (20, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.Chewbacca), "MISSION/DIALOGUE20", "MISSION/REWARD20", Mission.Difficulty.Easy, 2000, PartsManager.Instance.partForName("XW_Gun_02"), PartsManager.Instance.partForName("OB1_Gun_03"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            3f,
            10f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"XW_L_Wing\"},\"Connector_L_Wing_2\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"XW_R_Wing\"},\"Connector_R_Wing_2\":{\"Connectors\":{},\"Model\":\"Pirate_R_Wing\"}},\"Model\":\"XW_Core_Connectors\"},\"rotation\":{\"x\":0.111526161432266,\"y\":-0.804124355316162,\"z\":0.104213289916515,\"w\":-0.574530720710754}}")));
        // The only constraint is Brown in the first colour slot. Parts, floats and model are all
        // empty.
        missions.Add (new Mission (21, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.Jawa), "MISSION/DIALOGUE21", "MISSION/REWARD21", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.Brown,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Uses the separate character id EmperorPalpatine_Era2, not the one used in mission 6. One
        // part, TIE_Gun_03, is set and Yellow is the colour. The closing semicolon sits on the
        // next line, which C# accepts.
        missions.Add (new Mission (22, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.EmperorPalpatine_Era2), "MISSION/DIALOGUE22", "MISSION/REWARD22", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("TIE_Gun_03"), null, null, null,
            BrickColorCategory.Yellow,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Tie_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"Tie_Gun\"},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Tie_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"Tie_R_Wing\"}},\"Model\":\"Tie_Core\"},\"rotation\":{\"x\":-0.261686950922012,\"y\":-0.68218457698822,\"z\":-0.436284363269806,\"w\":-0.525166809558868}}")))
        ;
        // Three parts (gun and two wings) with Black as the colour. Only the fourth float pair is
        // used: 8f with 10f.
        missions.Add (new Mission (23, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.DarthVader), "MISSION/DIALOGUE23", "MISSION/REWARD23", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_Gun_04"), PartsManager.Instance.partForName("Pirate_L_Wing_02"), PartsManager.Instance.partForName("Pirate_R_Wing_02"), null,
            BrickColorCategory.Black,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            8f,
            10f, null
            ));
        // Black colour and TIE wings in slots 1 and 3. Only the second float pair is set: 6f with
        // 10f.
        missions.Add (new Mission (24, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.DarthVader), "MISSION/DIALOGUE24", "MISSION/REWARD24", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Tie_L_Wing_03"), null, PartsManager.Instance.partForName("Tie_R_Wing_03"), null,
            BrickColorCategory.Black,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            6f,
            10f,
            0f,
            0f,
            0f,
            0f, null
            ));
	    // Hard with an integer of 2000. Three float pairs are set: (6f, 10f), (6f, 10f) and (-4f,
	    // 10f), with the third pair left at zero. Negative first values appear here and in
	    // missions 39 and 47, always still paired with 10f.
	    missions.Add (new Mission (25, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.LukeSkywalker), "MISSION/DIALOGUE25", "MISSION/REWARD25", Mission.Difficulty.Hard, 2000, PartsManager.Instance.partForName("OB1_L_Wing_06"), PartsManager.Instance.partForName("OB1_Gun_06"), PartsManager.Instance.partForName("OB1_R_Wing_06"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            6f,
            10f,
            6f,
            10f,
            0f,
            0f,
            -4f,
            10f, null
            ));
        // One engine part in slot 1, colours Blue then White, and the second float pair set to 4f
        // with 10f.
        missions.Add (new Mission (26, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.LukeSkywalker), "MISSION/DIALOGUE26", "MISSION/REWARD26", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_Engine_05"), null, null, null,
            BrickColorCategory.Blue,
            BrickColorCategory.White,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // This FixShip's model is a bare Tie_Core with no connectors. The two wing parts sit in
        // slots 1 and 3, and the second float pair is set to 4f with 10f. Its rotation matches
        // mission 14's exactly.
        missions.Add (new Mission (27, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.HanSoloYoung), "MISSION/DIALOGUE27", "MISSION/REWARD27", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Tie_L_Wing_04"), null, PartsManager.Instance.partForName("Tie_R_Wing_04"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"Tie_Core\"},\"rotation\":{\"x\":0.0768863931298256,\"y\":-0.800271153450012,\"z\":0.0745946168899536,\"w\":-0.589991748332977}}")));
        // The last Era2 entry. Gun and engine parts sit in slots 1 and 2, with float pairs 1 and 3
        // each set: (6f, 10f) and (4f, 10f).
        missions.Add (new Mission (28, Mission.Eras.Era2, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.HanSoloYoung), "MISSION/DIALOGUE28", "MISSION/REWARD28", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_Gun_06"), PartsManager.Instance.partForName("XW_Engine_04"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            6f,
            10f,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f, null
            ));

        // The list now has seventeen missions, in id order.
        return missions;
    }

    /// <summary>
    /// Returns the twenty-one Era3 missions, ids 29 to 49 with no gaps. It uses the same managers
    /// and model parsing as the other era methods.
    /// </summary>
    public static List<Mission> missionsForEra3() {
        // New list on each call.
        List<Mission> missions = new List<Mission>();

        // In this Replica, each wing node nests two engines and two guns. The core's palette lists
        // Mat 3, Mat 13, Mat 1 and Mat 2 in that order, each with SavedColor equal to
        // OriginalColor. Palette order does not follow the material numbers.
        missions.Add (new Mission (29, Mission.Eras.Era3, Mission.MissionTypes.Replica, CharactersManager.Instance.characterForID (LegoCharacterID.PoeDameron), "MISSION/DIALOGUE29", "MISSION/REWARD29", Mission.Difficulty.Hard, 3000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"XW_Gun\",\"Palette\":[]},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"XW_Gun\",\"Palette\":[]}},\"Model\":\"XW_L_Wing\",\"Palette\":[]},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"XW_Gun\",\"Palette\":[]},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"XW_Gun\",\"Palette\":[]}},\"Model\":\"XW_R_Wing\",\"Palette\":[]}},\"Model\":\"XW_Core\",\"Palette\":[{\"MaterialName\":\"Mat 3\",\"OriginalColor\":{\"r\":27,\"g\":27,\"b\":27,\"a\":255},\"SavedColor\":{\"r\":27,\"g\":27,\"b\":27,\"a\":255}},{\"MaterialName\":\"Mat 13\",\"OriginalColor\":{\"r\":189,\"g\":101,\"b\":21,\"a\":255},\"SavedColor\":{\"r\":189,\"g\":101,\"b\":21,\"a\":255}},{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":122,\"g\":122,\"b\":122,\"a\":255},\"SavedColor\":{\"r\":122,\"g\":122,\"b\":122,\"a\":255}},{\"MaterialName\":\"Mat 2\",\"OriginalColor\":{\"r\":78,\"g\":78,\"b\":78,\"a\":255},\"SavedColor\":{\"r\":78,\"g\":78,\"b\":78,\"a\":255}}]},\"rotation\":{\"x\":-0.0188863798975945,\"y\":0.889264166355133,\"z\":-0.109644986689091,\"w\":0.443655967712402}}")));
        // Wing parts in slots 1 and 3 with the second float pair set to 4f with 10f. The model is
        // a bare XW_Core, and the same string appears in mission 31.
        missions.Add (new Mission (30, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.PoeDameron), "MISSION/DIALOGUE30", "MISSION/REWARD30", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_L_Wing_03"), null, PartsManager.Instance.partForName("XW_R_Wing_03"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"XW_Core\"},\"rotation\":{\"x\":-0.206585898995399,\"y\":0.843009233474731,\"z\":-0.141001224517822,\"w\":0.476210325956345}}")));
        // This FixShip fills all three leading part slots and three float pairs: (4f, 10f), (6f,
        // 10f), (6f, 10f). The fourth pair stays zero.
        missions.Add (new Mission (31, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.PoeDameron), "MISSION/DIALOGUE31", "MISSION/REWARD31", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_L_Wing_02"), PartsManager.Instance.partForName("XW_Engine_02"), PartsManager.Instance.partForName("XW_R_Wing_02"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            4f,
            10f,
            6f,
            10f,
            6f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"XW_Core\"},\"rotation\":{\"x\":-0.206585898995399,\"y\":0.843009233474731,\"z\":-0.141001224517822,\"w\":0.476210325956345}}")));
        // Hard with an integer of 2000. The Pirate tree has a gun socket under the right wing
        // only; the left wing node's Connectors map is empty.
        missions.Add (new Mission (32, Mission.Eras.Era3, Mission.MissionTypes.Replica, CharactersManager.Instance.characterForID (LegoCharacterID.LeiaOld), "MISSION/DIALOGUE32", "MISSION/REWARD32", Mission.Difficulty.Hard, 2000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Pirate_Gun\"}},\"Model\":\"Pirate_R_Wing\"}},\"Model\":\"Pirate_Core\"},\"rotation\":{\"x\":0.0704010128974915,\"y\":-0.816626667976379,\"z\":-0.0285279918462038,\"w\":-0.572145700454712}}")));
        // Both part slots hold engines (Pirate_Engine_05 and Pirate_Engine_04), and the third
        // float pair is set to 6f with 10f. The wing layout matches mission 32, but this core
        // model is Pirate_Core_Connectors and the rotation differs.
        missions.Add (new Mission (33, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.AdmiralAckbar), "MISSION/DIALOGUE33", "MISSION/REWARD33", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_Engine_05"), PartsManager.Instance.partForName("Pirate_Engine_04"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            6f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Pirate_Gun\"}},\"Model\":\"Pirate_R_Wing\"}},\"Model\":\"Pirate_Core_Connectors\"},\"rotation\":{\"x\":0.0016543633537367,\"y\":-0.809004008769989,\"z\":0.160392165184021,\"w\":-0.565494656562805}}")));
        // Easy with an integer of 1000. This FixShip has a single engine part and float pairs 2
        // and 3 each set to 2f with 10f. The model is a core with no connectors.
        missions.Add (new Mission (34, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.LeiaOld), "MISSION/DIALOGUE34", "MISSION/REWARD34", Mission.Difficulty.Easy, 1000, PartsManager.Instance.partForName("Pirate_Engine_02"), null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            2f,
            10f,
            2f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"Pirate_Core_Connectors\"},\"rotation\":{\"x\":0.0337804816663265,\"y\":-0.862913966178894,\"z\":-0.0374437011778355,\"w\":-0.502828419208527}}")));
        // The only entry here that fills three colour slots: White, Orange, Yellow. Float pairs 1
        // and 3 are each set to 4f with 10f. The two parts come from different families (OB1
        // engine, XW gun).
        missions.Add (new Mission (35, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.AdmiralAckbar), "MISSION/DIALOGUE35", "MISSION/REWARD35", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("OB1_Engine_06"), PartsManager.Instance.partForName("XW_Gun_03"), null, null,
            BrickColorCategory.White,
            BrickColorCategory.Orange,
            BrickColorCategory.Yellow,
            BrickColorCategory.NONE,
            4f,
            10f,
            0f,
            0f,
            4f,
            10f,
            0f,
            0f, null
            ));
        // This Replica's TIE tree has two guns and two wings on the core and no Palette key. That
        // is a third form alongside empty and filled palettes.
        missions.Add (new Mission (36, Mission.Eras.Era3, Mission.MissionTypes.Replica, CharactersManager.Instance.characterForID (LegoCharacterID.TieOfficer), "MISSION/DIALOGUE36", "MISSION/REWARD36", Mission.Difficulty.Hard, 3000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Tie_Gun\"},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Tie_L_Wing\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"Tie_Gun\"},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"Tie_R_Wing\"}},\"Model\":\"Tie_Core\"},\"rotation\":{\"x\":-0.0439806133508682,\"y\":-0.801470696926117,\"z\":0.101215109229088,\"w\":-0.587763488292694}}")));
        // Engine and gun parts in slots 1 and 2. Float pairs 1 and 3 are set to 4f with 10f and 5f
        // with 10f. The two part names are written with different casing of the family prefix
        // ("Tie_" and "TIE_").
        missions.Add (new Mission (37, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.TiePilot), "MISSION/DIALOGUE37", "MISSION/REWARD37", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Tie_Engine_06"), PartsManager.Instance.partForName("TIE_Gun_02"), null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            4f,
            10f,
            0f,
            0f,
            5f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Tie_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"Tie_R_Wing\"}},\"Model\":\"Tie_Core_Connectors\"},\"rotation\":{\"x\":-0.115570291876793,\"y\":-0.674663722515106,\"z\":0.103000052273273,\"w\":-0.721708714962006}}")));
        // Wing parts in slots 1 and 3. Float pairs 2 and 3 are set to 5f with 10f and 2f with 10f.
        // The rotation is close to, but not identical with, the one shared by missions 14 and 27.
        missions.Add (new Mission (38, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_FixShip, CharactersManager.Instance.characterForID (LegoCharacterID.TiePilot), "MISSION/DIALOGUE38", "MISSION/REWARD38", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Tie_L_Wing_05"), null, PartsManager.Instance.partForName("Tie_R_Wing_05"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            5f,
            10f,
            2f,
            10f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{},\"Model\":\"Tie_Core_Connectors\"},\"rotation\":{\"x\":0.0768863931298256,\"y\":-0.800271093845367,\"z\":0.0745946168899536,\"w\":-0.589991748332977}}")));
        // Three parts in slots 1 to 3. Float pairs 3 and 4 are set: 8f with 10f and -8f with 10f.
        // The tree puts parts from four families (XW, OB1, Pirate, Tie) on a Pirate core, with a
        // palette whose saved colours equal the originals.
        missions.Add (new Mission (39, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.Chewbacca), "MISSION/DIALOGUE39", "MISSION/REWARD39", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_Engine_06"), PartsManager.Instance.partForName("Pirate_L_Wing_04"), PartsManager.Instance.partForName("Pirate_R_Wing_04"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            8f,
            10f,
            -8f,
            10f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\",\"Palette\":[]},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"Tie_R_Wing\",\"Palette\":[]}},\"Model\":\"Pirate_Core_Connectors\",\"Palette\":[{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"SavedColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255}},{\"MaterialName\":\"Mat 2\",\"OriginalColor\":{\"r\":84,\"g\":84,\"b\":84,\"a\":255},\"SavedColor\":{\"r\":84,\"g\":84,\"b\":84,\"a\":255}},{\"MaterialName\":\"Mat 3\",\"OriginalColor\":{\"r\":40,\"g\":40,\"b\":40,\"a\":255},\"SavedColor\":{\"r\":40,\"g\":40,\"b\":40,\"a\":255}},{\"MaterialName\":\"Mat 5\",\"OriginalColor\":{\"r\":107,\"g\":95,\"b\":77,\"a\":255},\"SavedColor\":{\"r\":107,\"g\":95,\"b\":77,\"a\":255}}]},\"rotation\":{\"x\":-0.0257735475897789,\"y\":0.853628396987915,\"z\":-0.14273989200592,\"w\":0.500279784202576}}")));
        // No parts; the colours are Brown then Green. The palette entries carry a BrickColor name
        // where other entries carry SavedColor, so palette entries in this file use either form.
        missions.Add (new Mission (40, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.Chewbacca), "MISSION/DIALOGUE40", "MISSION/REWARD40", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.Brown,
            BrickColorCategory.Green,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\",\"Palette\":[]},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\",\"Palette\":[]},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"Tie_Gun\",\"Palette\":[]}},\"Model\":\"Pirate_R_Wing\",\"Palette\":[]}},\"Model\":\"Tie_Core_Connectors\",\"Palette\":[{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"BrickColor\":\"Color014Hex0X879291\"},{\"MaterialName\":\"Mat 2\",\"OriginalColor\":{\"r\":84,\"g\":84,\"b\":84,\"a\":255},\"BrickColor\":\"Color992Hex0X535353\"},{\"MaterialName\":\"Mat 3\",\"OriginalColor\":{\"r\":30,\"g\":30,\"b\":30,\"a\":255},\"BrickColor\":\"Color016Hex0X050605\"},{\"MaterialName\":\"Mat 6\",\"OriginalColor\":{\"r\":160,\"g\":0,\"b\":0,\"a\":255},\"BrickColor\":\"Color020Hex0Xa1030C\"}]},\"rotation\":{\"x\":-0.0853724330663681,\"y\":0.59122908115387,\"z\":-0.0518515557050705,\"w\":0.800294518470764}}")));
        // Default FreeBuild: no parts, colours or floats, and a null model.
        missions.Add (new Mission (41, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.Rey), "MISSION/DIALOGUE41", "MISSION/REWARD41", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
	    // Three parts (engine, left wing, right wing). Float pairs 2 and 3 are each set to 4f with
	    // 10f.
	    missions.Add (new Mission (42, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.Rey), "MISSION/DIALOGUE42", "MISSION/REWARD42", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_Engine_03"), PartsManager.Instance.partForName("XW_L_Wing_06"), PartsManager.Instance.partForName("XW_R_Wing_06"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            4f,
            10f,
            4f,
            10f,
            0f,
            0f, null
            ));
        // Unlike the other FreeBuild entries, this one passes three parts (TIE wings around an XW
        // gun). Colours and floats stay empty and the model is still null.
        missions.Add (new Mission (43, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.CaptainPhasma), "MISSION/DIALOGUE43", "MISSION/REWARD43", Mission.Difficulty.Easy, 1000, PartsManager.Instance.partForName("Tie_L_Wing_06"), PartsManager.Instance.partForName("XW_Gun_04"), PartsManager.Instance.partForName("Tie_R_Wing_06"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
	    // The only constraints are the colours Yellow then Red. Parts and floats are empty.
	    missions.Add (new Mission (44, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.CaptainPhasma), "MISSION/DIALOGUE44", "MISSION/REWARD44", Mission.Difficulty.Medium, 2000, null, null, null, null,
            BrickColorCategory.Yellow,
            BrickColorCategory.Red,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
        // Three parts and two colours (White, Red), with all floats zero. The model is an XW tree
        // in which each wing nests two engines and two guns.
        missions.Add (new Mission (45, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.XWingPilot), "MISSION/DIALOGUE45", "MISSION/REWARD45", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_Gun_05"), PartsManager.Instance.partForName("XW_L_Wing_04"), PartsManager.Instance.partForName("XW_R_Wing_04"), null,
            BrickColorCategory.White,
            BrickColorCategory.Red,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"XW_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"XW_Gun\"}},\"Model\":\"XW_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"XW_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"XW_Gun\"}},\"Model\":\"XW_R_Wing\"}},\"Model\":\"XW_Core\"},\"rotation\":{\"x\":0.264159560203552,\"y\":-0.848440051078796,\"z\":-0.0248891469091177,\"w\":-0.457984507083893}}")));
	    // Default FreeBuild with Finn, who also gives mission 47.
	    missions.Add (new Mission (46, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_FreeBuild, CharactersManager.Instance.characterForID (LegoCharacterID.Finn), "MISSION/DIALOGUE46", "MISSION/REWARD46", Mission.Difficulty.Easy, 1000, null, null, null, null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f, null
            ));
	    // Float pairs 2 and 4 are set: 2f with 10f and -8f with 10f. The colours are Blue then
	    // Yellow. The tree names a socket "Connector_Gun001", and its right wing carries EscapePod
	    // engines and OB1 guns.
	    missions.Add (new Mission (47, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithShip_CustomizeShip, CharactersManager.Instance.characterForID (LegoCharacterID.Finn), "MISSION/DIALOGUE47", "MISSION/REWARD47", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_L_Wing_03"), PartsManager.Instance.partForName("Pirate_Gun_02"), PartsManager.Instance.partForName("Pirate_R_Wing_03"), null,
            BrickColorCategory.Blue,
            BrickColorCategory.Yellow,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            2f,
            10f,
            0f,
            0f,
            -8f,
            10f, ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"XW_Engine\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"XW_Gun\"},\"Connector_Gun001\":{\"Connectors\":{},\"Model\":\"XW_Gun\"},\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Pirate_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Engine 1\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\"},\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"},\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"OB1_Gun\"}},\"Model\":\"XW_R_Wing\"}},\"Model\":\"Pirate_Core_Connectors\"},\"rotation\":{\"x\":-0.322199881076813,\"y\":0.766607463359833,\"z\":-0.109856992959976,\"w\":0.544455587863922}}")));
	    // Three parts, two colours (Orange, Red) and three float pairs: (6f, 10f), (5f, 10f), (4f,
	    // 10f). The fourth pair is zero.
	    missions.Add (new Mission (48, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.KyloRen), "MISSION/DIALOGUE48", "MISSION/REWARD48", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("XW_L_Wing_05"), PartsManager.Instance.partForName("TIE_Gun_06"), PartsManager.Instance.partForName("XW_R_Wing_05"), null,
            BrickColorCategory.Orange,
            BrickColorCategory.Red,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            6f,
            10f,
            5f,
            10f,
            4f,
            10f,
            0f,
            0f, null
            ));
        // The last Era3 entry. Pirate wings sit in slots 1 and 3, and only the fourth float pair
        // is set: 8f with 10f.
        missions.Add (new Mission (49, Mission.Eras.Era3, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased, CharactersManager.Instance.characterForID (LegoCharacterID.KyloRen), "MISSION/DIALOGUE49", "MISSION/REWARD49", Mission.Difficulty.Medium, 2000, PartsManager.Instance.partForName("Pirate_L_Wing_06"), null, PartsManager.Instance.partForName("Pirate_R_Wing_06"), null,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            BrickColorCategory.NONE,
            0f,
            0f,
            0f,
            0f,
            0f,
            0f,
            8f,
            10f, null
            ));

	    // The list now has twenty-one missions, in id order.
	    return missions;
	}

}
