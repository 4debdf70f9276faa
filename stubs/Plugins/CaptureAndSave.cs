// Stand-in for the CaptureAndSave plug-in: "saving to the device gallery" writes the image as a PNG file in a folder under the persistent data path.
using System;
using System.IO;
using UnityEngine;

public class CaptureAndSave : MonoBehaviour
{
    /// <summary>Folder under Application.persistentDataPath that stands for the device's photo gallery.</summary>
    const string GalleryFolder = "Gallery";

    public void SaveTextureToGallery(Texture2D texture)
    {
        string folder = Path.Combine(Application.persistentDataPath, GalleryFolder);
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "Image_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
        File.WriteAllBytes(file, texture.EncodeToPNG());
        Debug.Log("CaptureAndSave: saved " + file);
    }
}

namespace CaptureAndSaveLib
{
    /// <summary>The plug-in's namespace; the game only imports it.</summary>
    public static class CaptureAndSaveLibPlaceholder { }
}
