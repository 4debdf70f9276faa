/*
 * Keeps the list of saved user photos as a lazily created singleton. The first access to Instance
 * loads the list through DataManager, drops entries whose image file is no longer in persistent
 * data, and saves if anything was removed. Adding or deleting a photo updates the in-memory list
 * and writes it straight back, and deleting also removes the image file. A static helper sizes a
 * RawImage to cover a target rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

public class PhotoManager {
    static PhotoManager instance;

    string photoFileData = "/photoListData";
    List<UserPhoto> userPhotos = new List<UserPhoto>();

    private PhotoManager()
    {
        loadPhotoData();
    }

    public static PhotoManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new PhotoManager();
            }

            return instance;
        }
    }

    public void addPhoto(UserPhoto newShot)
    {
        userPhotos.Add(newShot);

        savePhotoData();
    }

    public List<UserPhoto> getPhotos()
    {
        return userPhotos;
    }

    void loadPhotoData()
    {
        // If nothing loads, the initial empty list is kept.
        List<UserPhoto> data = DataManager.loadEntityAtPath<List<UserPhoto>>(photoFileData);

        if(data != null)
        {
            userPhotos = data;
        }

        bool changed = false;

        // Walks backwards so that removing entry i does not shift the indices still to be checked.
        for(int i = userPhotos.Count - 1; i > -1;  i--)
        {
            string path = Application.persistentDataPath + "/" + userPhotos[i].filename;

            if(!System.IO.File.Exists(path))
            {
                deletePhoto(i);
                changed = true;
            }
        }

        if(changed == true)
        {
            savePhotoData();
        }
    }

    void savePhotoData()
    {
        DataManager.saveEntityAtPath(userPhotos, photoFileData);
    }

	public void deletePhoto(int index)
	{
        // index points into the stored list, which keeps the order photos were added in; the file
        // is deleted only if it exists, but the entry is removed either way.
        List<UserPhoto> photos = getPhotos ();

        UserPhoto photo = photos [index];

        string fullpath = Application.persistentDataPath + "/"+  photo.filename;

        if (System.IO.File.Exists(fullpath))
        {
            System.IO.File.Delete(fullpath);
        }

        photos.RemoveAt (index);

        savePhotoData ();
	}

    //----------------------------------------------------------------------------
    public static void scaleImageToScreen(RawImage image, RectTransform targetTransform)
    {
        image.SetNativeSize();

        // Fits the width first and grows to the target height when that is too short, so the image
        // covers the target: a 1920x1080 texture in a 1000x800 rect gives 1000x563, then 1422x800.
        int targetWidth = (int)targetTransform.rect.width;
        int targetHeight = (int)targetTransform.rect.height;

        var currentTexture = image.texture;
        var w = currentTexture.width;
        var h = currentTexture.height;
        var aspect = (float)w / h;

        var newWidth = targetWidth;
        var newHeight = Mathf.RoundToInt(newWidth / aspect);

        if (newHeight < targetHeight)
        {
            newHeight = targetHeight;
            newWidth = Mathf.RoundToInt(newHeight * aspect);
        }

        image.rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
    }
}
