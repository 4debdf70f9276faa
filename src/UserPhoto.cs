/*
 * A serializable record holding the filename of one saved photo.
 */
using UnityEngine;

[System.Serializable]
public class UserPhoto
{
    /// <summary>
    /// Set to the same path that was passed to DataManager.saveFile, and later used to load the
    /// image back.
    /// </summary>
    public string filename;
}
