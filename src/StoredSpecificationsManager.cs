using System.Collections.Generic;
using UnityEngine;

public class StoredSpecificationsManager
{
	private ModelSpecification _currentShip;
	private List<ModelSpecification> _userModelSpecifications;	private string userModelSpecificationsKey = "/saved_user_model_specifications.gd";
	public ModelSpecification currentShip {
		get {
			// Lazily resolved; stays null while no designs are saved.
			if (_currentShip == null && userModelSpecifications.Count > 0) {
				int storedIndex = PlayerPrefs.GetInt("current_ship", -1);
				if (storedIndex >= 0 && storedIndex < userModelSpecifications.Count) {
					// The stored index is used only while it is still within the list.
					_currentShip = userModelSpecifications[storedIndex];
				} else {
					// With no valid saved choice, the most recently added design is used.
					_currentShip = userModelSpecifications[userModelSpecifications.Count - 1];
				}
			}
			return _currentShip;
		}
		set {
			// Stores -1 if the value is not in the list, which the getter treats as no saved choice.
			PlayerPrefs.SetInt("current_ship", userModelSpecifications.IndexOf(value));
			_currentShip = value;
		}
	}

	public int currentShipIndex {
		get {
			return userModelSpecifications.IndexOf(currentShip);
		}
		set {
			// Only the upper bound is checked; a negative value throws.
			if (value >= userModelSpecifications.Count) {
				Debug.LogWarning("StoredSpecificationManager: set current ship index (" + value + ") can't be out of bounds ( 0," + userModelSpecifications.Count + ")");
				return;
			}
			currentShip = userModelSpecifications[value];
		}
	}

	public List<ModelSpecification> userModelSpecifications {
		get {
			if (_userModelSpecifications == null) {
				List<ModelSpecification> list = DataManager.loadEntityAtPath<List<ModelSpecification>>(userModelSpecificationsKey);
				// Falls back to an empty list when nothing is saved, so callers never get null.
				_userModelSpecifications = list ?? new List<ModelSpecification>();
			}
			return _userModelSpecifications;
		}
		set { _userModelSpecifications = value; }
	}

	public StoredSpecificationsManager()
	{
	}

	public void addUserModelSpecification(ModelSpecification specification)
	{
		//rotation is not saved but used for previews and needs to be cleaned up
		specification.rotation = Quaternion.Euler(Vector3.zero);
		userModelSpecifications.Add(specification);
		DataManager.saveEntityAtPath(userModelSpecifications, userModelSpecificationsKey);
	}

	public void deleteUserModelSpecification(ModelSpecification specification)
	{
		userModelSpecifications.Remove(specification);
		DataManager.saveEntityAtPath(userModelSpecifications, userModelSpecificationsKey);
		refreshCurrentShipAfterRemoval();
	}

	private void refreshCurrentShipAfterRemoval()
	{
		if (_currentShip != null && !userModelSpecifications.Contains(_currentShip)) {
			_currentShip = null;
			PlayerPrefs.DeleteKey("current_ship");
		} else if (_currentShip != null) {
			PlayerPrefs.SetInt("current_ship", userModelSpecifications.IndexOf(_currentShip));
		}
	}

	public void deleteUserModelSpecification(int index)
	{
		if (index >= userModelSpecifications.Count) {
			Debug.LogWarning("GameStateManager: can't remove because index (" + index + ") is bigger than saved count (" + userModelSpecifications.Count + ")");
		} else {
			// Remove by value deletes the first equal entry, which can differ from index if
			// duplicates exist.
			userModelSpecifications.Remove(userModelSpecifications[index]);
			DataManager.saveEntityAtPath(userModelSpecifications, userModelSpecificationsKey);
			refreshCurrentShipAfterRemoval();
		}
	}

	public void replaceUserModelSpecification(int atIndex, ModelSpecification specification)
	{
		userModelSpecifications[atIndex] = specification;
		DataManager.saveEntityAtPath(userModelSpecifications, userModelSpecificationsKey);
	}

	public void deleteAll()
	{
		// The cached list is cleared as well, so this instance no longer returns the old designs.
		DataManager.deleteEntryAtPath(userModelSpecificationsKey);
		_userModelSpecifications = new List<ModelSpecification>();
	}
}
