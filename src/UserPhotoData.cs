/*
 * Wraps a photo file path and builds the photo list from the saved photos.
 */
using System;
using System.Collections.Generic;

public class UserPhotoData
{
    public string path;

    public UserPhotoData(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Keeps only photos whose file DataManager reports as existing, then reverses the list so the
    /// most recently added comes first.
    /// </summary>
    public static List<UserPhotoData> loadImagesFromDisk()
    {
        List<UserPhoto> photos = PhotoManager.Instance.getPhotos();

        List<UserPhotoData> imagesOnDisk = new List<UserPhotoData>();

        foreach (UserPhoto photo in photos)
        {
            if (DataManager.fileExists(photo.filename))
            {
                imagesOnDisk.Add(new UserPhotoData(photo.filename));
            }
        }

        imagesOnDisk.Reverse();

        return imagesOnDisk;
    }
}
