/*
 * Catalogue entry for a part: its fixed stats plus optional unlock and first-display times. A part
 * counts as unlocked or displayed once the matching time is set, and each time is recorded at most
 * once. Equality compares fileName and partType only.
 */
using System;
using UnityEngine;

public class Part : IEquatable<Part>
{
    public Part(string fileName, ModelSegmentType partType, float firePower, float maneuver, float speed, float size, bool unlocked)
    {
        this.fileName = fileName;
        this.partType = partType;
        this.firePower = firePower;
        this.maneuver = maneuver;
        this.speed = speed;
        this.size = size;
        // Parts that start unlocked get DateTime.MinValue for both times, so they report as
        // unlocked and already displayed.
        this.unlockTime = unlocked ? (DateTime?)DateTime.MinValue : null;
        this.firstDisplayTime = unlocked ? (DateTime?)DateTime.MinValue : null;
    }

    //Main Properties
    public string fileName {get; private set;}
    public ModelSegmentType partType {get; private set;}
    public float firePower {get; private set;}
    public float maneuver {get; private set;}
    public float speed {get; private set;}
    public float size {get; private set;}

    public DateTime? unlockTime { get; private set; }
    public DateTime? firstDisplayTime { get; private set; }

    public bool unlocked { get { return unlockTime.HasValue; } }
    public bool displayed { get { return firstDisplayTime.HasValue; } }

    public void unlockPart(DateTime? unlockTime = null)
    {
        if (!this.unlockTime.HasValue)
        {
            // The first call wins, and later calls are ignored; with no argument the current UTC
            // time is used.
            this.unlockTime = unlockTime.HasValue ? unlockTime.Value : DateTime.UtcNow;
        }
    }

    public void markAsDisplayed(DateTime? displayTime = null)
    {
        // Display is not recorded while GameStateManager reports a current mission.
        if(!firstDisplayTime.HasValue && GameStateManager.instance.currentMission == null)
        {
            firstDisplayTime = displayTime.HasValue ? displayTime.Value : DateTime.UtcNow;
        }
    }

    public override string ToString()
    {
        return "fileName: " + fileName + " partType: " + partType.ToString();
    }

    public bool Equals(Part other) {
      if (other == null) {
        return false;
      }
      // Stats and timestamps play no part in equality.
      return fileName.Equals(other.fileName) && partType.Equals(other.partType);
    }

    public Sprite bluePrintForPart()
    {
        return BlueprintSpriteDatabase.Get(fileName);
    }
}
