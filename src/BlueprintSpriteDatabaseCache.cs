/*
 * Keeps one BlueprintSpriteDatabase per ModelSegmentType, plus a separate slot for the null type,
 * on a GameObject in the scene. The instance is found with FindObjectOfType and created on a new
 * GameObject when none exists. On a miss, a database is loaded through
 * BlueprintSpriteDatabase.GetInstance with useCache false, which stops the load from coming back
 * into the cache. The async path stores its result only when the observable emits. Clear empties
 * both slots and can also unload assets and destroy the GameObject.
 */
using System;
using System.Collections.Generic;
using MoreLinq;
using UnityEngine;
using UniRx;

public class BlueprintSpriteDatabaseCache : MonoBehaviour
{
	private BlueprintSpriteDatabase m_untypedStorage;
	private IDictionary<ModelSegmentType, BlueprintSpriteDatabase> m_storage;

	public static BlueprintSpriteDatabaseCache GetInstance(bool createIfMissing)
	{
        // FindObjectOfType runs on every call, so each read of Instance searches the scene.
        var instance = GameObject.FindObjectOfType<BlueprintSpriteDatabaseCache>();

		if (instance == null && createIfMissing)
		{
			instance = new GameObject(typeof(BlueprintSpriteDatabaseCache).Name).AddComponent<BlueprintSpriteDatabaseCache>();
		}

		return instance;
	}

	public static BlueprintSpriteDatabaseCache Instance
	{
		get { return GetInstance(true); }
	}

	protected IDictionary<ModelSegmentType, BlueprintSpriteDatabase> Storage
	{
		get
		{
			if (m_storage == null)
			{
				m_storage = new Dictionary<ModelSegmentType, BlueprintSpriteDatabase>();
			}
			return m_storage;
		}
	}

	public void Clear(bool unloadUnusedAssets = true, bool destroy = false)
	{
		// m_storage is still null if Storage was never read.
		if (m_storage != null) { m_storage.Clear(); }
		if (m_untypedStorage != null) { m_untypedStorage = null; }

		if (unloadUnusedAssets)
		{
			Resources.UnloadUnusedAssets();
		}

		if (destroy)
		{
            Destroy(gameObject);
		}
    }

    public BlueprintSpriteDatabase GetDatabase(ModelSegmentType? type)
	{
		BlueprintSpriteDatabase db;

		if (type == null)
		{
			if (m_untypedStorage == null)
			{
				// The dictionary's key type cannot be null, so the untyped database needs its own
				// field.
				m_untypedStorage = BlueprintSpriteDatabase.GetInstance(null, createIfMissing: true, useCache: false);
			}
			db = m_untypedStorage;
		}
		else if (!Storage.TryGetValue(type.Value, out db))
		{
			var dbT = BlueprintSpriteDatabase.GetInstance(type, createIfMissing: true, useCache: false);
			Storage[type.Value] = dbT;
			db = dbT;
		}

		return db;
	}

    public IObservable<BlueprintSpriteDatabase> GetDatabaseAsync(ModelSegmentType? type)
	{
		if (type == null)
		{
			if (m_untypedStorage == null)
			{
                // The slot stays empty until the load emits, so a second call made in the meantime
                // starts a load of its own.
                return BlueprintSpriteDatabase.GetInstanceAsync(null, createIfMissing: true, useCache: false)
                    .Do(x => m_untypedStorage = x);
			}
			return Observable.Return(m_untypedStorage);
		}

		BlueprintSpriteDatabase db;
		if (!Storage.TryGetValue(type.Value, out db))
		{
            return BlueprintSpriteDatabase.GetInstanceAsync(type, createIfMissing: true, useCache: false)
                .Do(x => Storage[type.Value] = x);
		}
		return Observable.Return(db);
	}
}
