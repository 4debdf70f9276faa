/*
 * Enum of tutorial modes; NONE is 0, hence the default.
 */
using System;
using UnityEngine;
using Battlehub.RTEditor;
using I2.Loc;
using ObjectExtensions = I2.Loc.ObjectExtensions;
using Object = UnityEngine.Object;

public enum TutorialMode
{
    NONE,
    FULL,
    PRODUCTION
}
