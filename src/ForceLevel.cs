/*
 * Describes one rank on the points ladder: its 1-based number, localization key, points threshold,
 * three sprites and an optional replica mission tied to that rank. ForcePointsManager builds the
 * full list of these, and the force meter panel reads them to draw badges.
 */
using UnityEngine;
using System;

public class ForceLevel : IEquatable<ForceLevel> {

	public ForceLevel(int level, string displayNameCode, int requiredPoints, string badgeFrameSpriteName, string badgeIconSpriteName, string iconSpriteName, MissionsManager.ReplicaMissionNumbers? replicaMission = null) {

		this.level = level;

		this.displayNameCode = displayNameCode;

		this.requiredPoints = requiredPoints;

		// Sprites are loaded from Resources once, at construction, so each name must match an
		// asset under Icons/ForceMeter; a name with no asset leaves that property null.
		this.badgeFrameSprite = Resources.Load<Sprite>("Icons/ForceMeter/" + badgeFrameSpriteName);

		this.badgeIconSprite = Resources.Load<Sprite>("Icons/ForceMeter/" + badgeIconSpriteName);

		this.iconSprite = Resources.Load<Sprite>("Icons/ForceMeter/" + iconSpriteName);

		this.replicaMission = replicaMission;

	}

	public int level {
		get;
		private set;
	}

	public string displayNameCode {
		get;
		private set;
	}

	public string displayName {
		get {

			// The key is looked up on every read rather than cached.
			return LocalizationManager.Instance.Translate(displayNameCode);

		}
	}

	public int requiredPoints {
		get;
		private set;
	}

	public Sprite badgeFrameSprite {
		get;
		private set;
	}

	public Sprite badgeIconSprite {
		get;
		private set ;
	}

	public Sprite iconSprite {
		get;
		private set;
	}

	public MissionsManager.ReplicaMissionNumbers? replicaMission {
		get;
		private set;
	}
	
	public bool Equals(ForceLevel other) {
		if (other == null) {
			return false;
		}
		// Equality uses the level number alone, so two instances with the same level compare equal
		// whatever their points or sprites.
		return this.level.Equals(other.level);
	}

	public override string ToString() {

		return "ForceLevel: " + this.level + " name: " + this.displayNameCode + " required points: " + this.requiredPoints;

	}

}
