/*
 * Stores the sprites for blueprints as a ScriptableObject asset, one asset per ModelSegmentType
 * plus one for a null type, and looks them up by prefab name. Static helpers build a resource path
 * from the type and load the asset through Resources, either directly or as an observable. When no
 * asset exists and createIfMissing is set, they create an empty in-memory instance instead. By
 * default every lookup goes through BlueprintSpriteDatabaseCache, which calls back into
 * GetInstance with useCache false, so only the uncached path touches Resources. Sprites are
 * indexed by name in a dictionary that is built on the first lookup and dropped whenever Sprites
 * is reassigned.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using MoreLinq;
using UnityEngine;
using UniRx;

[Serializable]
public class BlueprintSpriteDatabase : ScriptableObject
{
    private const string SPRITE_TEXTURES_PATH = "Textures/Blueprints/";
    private const string RESOURCE_PATH = "Prefabs/Blueprints/";

    /// <summary>
    /// The null type uses this name instead of an enum value, so the untyped asset is named
    /// ExtraBlueprintSprites.
    /// </summary>
    private const string ASSET_TYPE_NAME_NULL = "Extra";
    private const string ASSET_TYPE_FORMAT = "{0}BlueprintSprites";
    private const string ASSET_PATH_FORMAT = "Assets/Resources/{0}.asset";

    [SerializeField, HideInInspector]
    private string m_guidHash;
    /// <summary>
    /// A serialized enum cannot hold null, so m_hasType records whether a type was set and m_type
    /// alone cannot tell null apart from Core.
    /// </summary>
    [HideInInspector, SerializeField]
    private ModelSegmentType m_type;
    [SerializeField, HideInInspector]
    private bool m_hasType;

    [SerializeField]
    private Sprite[] m_sprites;

    public static bool UseStored { get { return true; } }

    public static string GetAssetTypeName(ModelSegmentType? type)
    {
        return (type.HasValue) ? type.Value.ToString() : ASSET_TYPE_NAME_NULL;
    }

    public static string GetAssetName(ModelSegmentType? type)
    {
        return string.Format(ASSET_TYPE_FORMAT, GetAssetTypeName(type));
    }

    public static string GetResourcePath(ModelSegmentType? type)
    {
        return RESOURCE_PATH + GetAssetName(type);
    }

    /// <summary>
    /// For a null type this gives Prefabs/Blueprints/ExtraBlueprintSprites as the resource path and
    /// Assets/Resources/Prefabs/Blueprints/ExtraBlueprintSprites.asset as the asset path.
    /// </summary>
    public static string GetAssetPath(ModelSegmentType? type)
    {
        return string.Format(ASSET_PATH_FORMAT, GetResourcePath(type));
    }

    public static Sprite Get(string prefabName)
    {
        // The prefab name picks the database, and the indexer then returns null when that database
        // holds no sprite of that name.
        return GetInstance(ModelSegment.GetPrefabType(prefabName))[prefabName];
    }

    public static Sprite Get(BlueprintSpriteDatabase db, string prefabName)
    {
        return db[prefabName];
    }

    public static IObservable<Sprite> GetAsync(string prefabName)
    {
        return GetInstanceAsync(ModelSegment.GetPrefabType(prefabName)).Select(x => x[prefabName]);
    }

    public Sprite this[string prefabName]
    {
        get
        {
            Sprite sprite;
            // An unknown name yields null rather than throwing, so callers must check the result.
            return (SpriteMap.TryGetValue(prefabName, out sprite)) ? sprite : null;
        }
    }

    public bool Contains(string prefabName)
    {
        return SpriteMap.ContainsKey(prefabName);
    }

    public static BlueprintSpriteDatabase GetInstance(ModelSegmentType? type, bool async = false, bool createIfMissing = true, bool useCache = true)
    {
        if (useCache)
        {
            return BlueprintSpriteDatabaseCache.Instance.GetDatabase(type);
        }

        // Resources.Load returns null when nothing is at the path, and InitInstance then
        // substitutes an empty instance that exists only in memory.
        var db = Resources.Load<BlueprintSpriteDatabase>(GetResourcePath(type));
        db = InitInstance(db, type, createIfMissing);
        return db;
    }

    public static IObservable<BlueprintSpriteDatabase> GetInstanceAsync(ModelSegmentType? type, bool createIfMissing = true, bool useCache = true)
    {
        if (useCache)
        {
            return BlueprintSpriteDatabaseCache.Instance.GetDatabaseAsync(type);
        }

        // Last waits until the load operation has finished, so only the completed asset is passed
        // on.
        return Resources
            .LoadAsync<BlueprintSpriteDatabase>(GetResourcePath(type))
            .ToAsyncOperationObservable()
            .Last()
            .Select(x => x.asset as BlueprintSpriteDatabase)
            .Select(x => InitInstance(x, type, createIfMissing));
    }

    private static BlueprintSpriteDatabase InitInstance(BlueprintSpriteDatabase instance, ModelSegmentType? type, bool createIfMissing)
    {
        if (instance == null && createIfMissing)
        {
            instance = CreateInstance<BlueprintSpriteDatabase>();
            instance.Type = type;
        }
        return instance;
    }

    public static void RefreshAll()
    {
        // Loads every enum value and the null type with the cache bypassed, creating empty
        // instances for missing assets; the returned databases are not kept.
        Enum.GetValues(typeof(ModelSegmentType)).Cast<ModelSegmentType>()
            .Select(x => (ModelSegmentType?) x)
            .Concat(new ModelSegmentType?[] { null })
            .ForEach(type => GetInstance(type, createIfMissing: true, useCache: false));
    }

    public static void ClearAll(bool unloadUnusedAssets = true, bool destroy = false)
    {
        // Passing createIfMissing false stops ClearAll from spawning a cache GameObject when none
        // exists.
        var cache = BlueprintSpriteDatabaseCache.GetInstance(createIfMissing: false);
        if (cache != null)
        {
            cache.Clear(unloadUnusedAssets, destroy);
        }
    }

    public ModelSegmentType? Type
    {
        get { return (m_hasType) ? m_type : (ModelSegmentType?) null; }
        private set
        {
            m_hasType = value.HasValue;
            // Core is only a filler for null; the getter still returns null because m_hasType is
            // false.
            m_type = (value.HasValue) ? value.Value : ModelSegmentType.Core;
        }
    }

    public Sprite[] Sprites
    {
        get
        {
            if (m_sprites == null) { m_sprites = new Sprite[0]; }
            return m_sprites;
        }
        set
        {
            // A null assignment becomes an empty array, and clearing _spriteMap forces the name
            // index to be rebuilt from the new sprites.
            m_sprites = (value != null) ? value : new Sprite[0];
            _spriteMap = null;
        }
    }

    private Dictionary<string, Sprite> _spriteMap;
    public Dictionary<string, Sprite> SpriteMap
    {
        get
        {
            if (_spriteMap == null)
            {
                // Keyed by each sprite's name, which is the string the indexer and Contains
                // compare against a prefab name.
                _spriteMap = Sprites.ToDictionary(x => x.name);
            }
            return _spriteMap;
        }
    }

    /// <summary>
    /// Starts from a fixed offset, then for each character adds its code and multiplies, with ulong
    /// arithmetic wrapping modulo 2^64. An empty string returns the offset unchanged.
    /// </summary>
    private static ulong CalculateHash(string read) {
        const ulong hashOffset = 3074457345618258791UL;
        const ulong hashMultiplier = 3074457345618258799UL;

        ulong hash = hashOffset;
        for (var i = 0; i < read.Length; ++i) {
            hash += read[i];
            hash *= hashMultiplier;
        }

        return hash;
    }
}
