using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Job 4: the managers save through DataManager under persistentDataPath and read the files back after a restart.
[Collection("Engine")]
public class SaveDataTest : IDisposable
{
	readonly string m_dataPath;

	public SaveDataTest()
	{
		EngineHost.Reset();
		m_dataPath = Path.Combine(Path.GetTempPath(), "save-data-test-" + Guid.NewGuid().ToString("N"));
		EngineHost.PersistentDataPath = m_dataPath;
	}

	public void Dispose()
	{
		if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
	}

	/// <summary>A new start of the game: the manager's singleton is made again and reads its files.</summary>
	static void Restart<T>()
	{
		foreach (var field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
			if (field.FieldType == typeof(T)) field.SetValue(null, null);
	}

	[Fact]
	public void PhotoListIsReadBackWithoutPhotosWhoseFileIsGone()
	{
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "kept.png"), new byte[] { 1, 2, 3 });
		Restart<PhotoManager>();
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "kept.png" });
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "gone.png" });

		Restart<PhotoManager>();
		Assert.Equal(new[] { "kept.png" }, PhotoManager.Instance.getPhotos().Select(x => x.filename).ToArray());
		Restart<PhotoManager>();
		Assert.Equal(new[] { "kept.png" }, PhotoManager.Instance.getPhotos().Select(x => x.filename).ToArray());
	}
}
