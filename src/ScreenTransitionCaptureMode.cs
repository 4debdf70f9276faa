/*
 * Enum of three capture modes: frame buffer, inclusive or exclusive cameras.
 */
using UnityEngine;
using UnityEngine.UI;
using Battlehub.RTEditor;
using UnityEngine.Events;

public enum ScreenTransitionCaptureMode {
    FrameBuffer,
    CamerasInclusive,
    CamerasExclusive
}
