/*
 * Keeps one shared list of every character, built fresh from CharactersFactory and then given the
 * unlock dates saved under a fixed DataManager key. Unlocking through this manager writes the
 * whole list back at once, and a reset deletes the saved entry and saves a fresh list. Lookups
 * scan the list by ID, and active characters are those for which MissionsManager reports at least
 * one mission.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharactersManager
{
	/// <summary>
	/// This is the live list that allLegoCharacters hands out; a reset replaces it with a new list,
	/// so references taken earlier keep pointing at the old objects.
	/// </summary>
	private List<LegoCharacter> allCharacters;
	private string allCharactersKey = "/CharactersManagerAllCharacters";
	
	#region singelton
	protected CharactersManager()
	{
		allCharacters = CharactersFactory.allCharacters();

		// check if stored character data
		List<LegoCharacter> storedCharacters = DataManager.loadEntityAtPath<List<LegoCharacter>>(allCharactersKey);

		// check if valid data
		if(storedCharacters != null)
		{
			// merge stored characters in
			foreach(LegoCharacter storedCharacter in storedCharacters)
			{
				// if character is unlocked then unlock it
				if(storedCharacter.unlockedAt != null)
				{
					// Equals matches on characterID only, so a saved entry finds its factory
					// character by ID; saved IDs with no factory match are ignored.
					LegoCharacter matchingCharacter = allCharacters.Find(x => x.Equals(storedCharacter));
					if(matchingCharacter != null)
					{
						matchingCharacter.unlockCharacterAt(storedCharacter.unlockedAt.Value);
					}
				}
			}
		}
	}

	private static CharactersManager _instance = null;

	public static CharactersManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new CharactersManager();
			}
			return _instance;
		}
	}
	#endregion

	public void unlockCharacter(LegoCharacter character)
	{
		character.unlockCharacter();
		// save all characters to disk
		saveAllCharacters();
	}

	public LegoCharacter characterForID(LegoCharacterID characterID)
	{
		foreach(LegoCharacter character in allCharacters)
		{
			if(character.characterID.Equals(characterID))
			{
				return character;
			}
		}

		// Returns null rather than throwing, so callers must check the result.
		Debug.Log("Warning: Did not found character with ID: " + characterID);
		return null;
	}

	public List<LegoCharacter> allLegoCharacters()
	{
		return allCharacters;
	}

	public List<LegoCharacter> allActiveCharacters()
	{
        return allCharacters.FindAll((x) => { return MissionsManager.Instance.missionsForCharacter(x).Count > 0; });
	}
	
	private void saveAllCharacters()
	{
		DataManager.saveEntityAtPath<List<LegoCharacter>>(allCharacters, allCharactersKey);
	}

	public void resetCharactersProgress()
	{
		//remove all 
		DataManager.deleteEntryAtPath(allCharactersKey);

		// recreate all characters
		allCharacters = CharactersFactory.allCharacters();

		saveAllCharacters();
	}
}
