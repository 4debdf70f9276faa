using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using FullSerializer;

/// <summary>
/// Static helpers for files under Application.persistentDataPath. Paths are joined by plain
/// concatenation, so callers must pass a leading separator, except for fileExists, which adds one.
/// </summary>
public class DataManager {
	
	private static readonly fsSerializer _serializer = new fsSerializer();
	
	/// <summary>
	/// Rejects every object type so that only the stored JSON string can be read back.
	/// </summary>
	private sealed class StringOnlyBinder : SerializationBinder {
		public override Type BindToType(string assemblyName, string typeName) {
			throw new SerializationException("Unexpected type in saved entity: " + typeName);
		}
	}
	
	/// <summary>
	/// Saves the entity.
	/// </summary>
	/// <param name="entity">Entity.</param>
	/// <param name="path">Path.</param>
	public static void saveEntityAtPath<T>(T entity, string path) {
		
		if (path == null || entity == null || path.Length == 0) {
			Debug.Log ("Error saving entity: Cant be empty!");
			return;
		}
		
		string absolutePath = Application.persistentDataPath + path;
		// File.Create truncates an existing file before serialising, so a failure leaves it empty.
		// The error is rethrown after logging.
		FileStream file = File.Create(absolutePath);
		try {
			fsData data = null;
			_serializer.TrySerialize(entity, out data);
			string jsondata = fsJsonPrinter.CompressedJson(data);
						
			BinaryFormatter bf = new BinaryFormatter();
			// The entity goes to JSON first and only that string is binary-formatted, which is
			// what lets the loader accept nothing but a string.
			bf.Serialize(file, jsondata);
		} catch (Exception e) {
			Debug.Log ("Error saving entity: " + e.Message);
			throw e;
		} finally {
			file.Close();
		}
	}
	
	/// <summary>
	/// Loads the entity at path.
	/// </summary>
	/// <returns>The entity at path.</returns>
	/// <param name="path">Path.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T loadEntityAtPath<T>(string path) {
		Environment.SetEnvironmentVariable ("MONO_REFLECTION_SERIALIZER", "yes");
		T entity = default(T);
		string absolutePath = Application.persistentDataPath + path;
		// A missing file returns default(T) (null for classes) instead of throwing; a corrupt file
		// throws after logging.
		if (File.Exists(absolutePath)) {
			FileStream file = File.Open(absolutePath, FileMode.Open);
			try {
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new StringOnlyBinder();
				string jsondata = (string)bf.Deserialize(file);
				fsData data = fsJsonParser.Parse(jsondata);
				_serializer.TryDeserialize(data, ref entity);
			} catch (Exception e) {
				Debug.Log ("Error loading entity: " + e.Message);
				throw e;
			} finally {
				file.Close();
			}	
		}
		return entity;
	}
	
	/// <summary>
	/// Deletes the entry at path.
	/// </summary>
	/// <param name="path">Path.</param>
	public static void deleteEntryAtPath(string path) {
		string absolutePath = Application.persistentDataPath + path;
		File.Delete(absolutePath);
	}
		
	/// <summary>
	/// Loads a file from persistentdata.
	/// </summary>
	/// <returns>The file.</returns>
	/// <param name="filename">Filename.</param>
	public static byte[] loadFile(string filename) {
		
		return File.ReadAllBytes(Application.persistentDataPath + filename);
		
	}
	
	/// <summary>
	/// Saves a file to persistent data
	/// </summary>
	/// <returns>The file.</returns>
	/// <param name="filename">Filename.</param>
	/// <param name="bytes">Bytes.</param>
	public static string saveFile(string filename, byte[] bytes) {
		
		string filepath = Application.persistentDataPath + filename;
		
		File.WriteAllBytes(filepath, bytes);
		
		return filepath;
		
	}
	
	/// <summary>
	/// Determines whether file exists 
	/// </summary>
	/// <returns><c>true</c> if this instance file exists the specified filename; otherwise, <c>false</c>.</returns>
	/// <param name="filename">Filename.</param>
	public static bool fileExists(string filename) {
		
		return File.Exists(Application.persistentDataPath + "/" + filename);
		
	}
	
}
