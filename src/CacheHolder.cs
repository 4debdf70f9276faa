/*
 * Serializes a map from asset path to (name, segment type) pairs as a flat CacheEntry array,
 * because Unity does not serialize the dictionary. Each read of Cache builds a new dictionary by
 * grouping the entries by path in array order, and assigning to Cache flattens a dictionary back
 * into the array. Edits to a dictionary that was read do not reach the stored array until it is
 * assigned back.
 */
using System;
using System.Collections.Generic;
using MoreLinq;
using UniRx;
using UnityEngine;
using LinqTools;

[Serializable]
public class CacheHolder : MonoBehaviour
{
    [SerializeField]
    public CacheEntry[] _prefabCache;
    public Dictionary<string, Tuple<string, ModelSegmentType>[]> Cache
    {
        get
        {
            // A null or empty array reads as an empty dictionary, never null.
            if (_prefabCache == null || _prefabCache.Length == 0)
            {
                return new Dictionary<string, Tuple<string, ModelSegmentType>[]>(0);
            }

            var result = new Dictionary<string, Tuple<string, ModelSegmentType>[]>();

            foreach (var entry in _prefabCache)
            {
                Tuple<string, ModelSegmentType>[] list;
                var entryTuple = new[] {Tuple.Create(entry.assetName, entry.assetType)};
                if (!result.TryGetValue(entry.assetPath, out list))
                {
                    list = entryTuple.AsSafeEnumerable().ToArray();
                    result[entry.assetPath] = list;
                }
                else
                {
                    // A repeated path appends to its array. For example, entries (p, "a", Core)
                    // and (p, "b", Core) give p → [("a", Core), ("b", Core)].
                    result[entry.assetPath] = list.AsSafeEnumerable().Concat(entryTuple).ToArray();
                }
            }

            return result;
        }
        set
        {
            if (value == null)
            {
                _prefabCache = null;
            }
            else
            {
                var result = new List<CacheEntry>();

                foreach (var kv in value)
                {
                    foreach (var entry in kv.Value)
                    {
                        // Each tuple becomes one entry, so a key whose array is empty writes
                        // nothing and is gone on the next read.
                        result.Add(new CacheEntry(kv.Key, entry.Item1, entry.Item2));
                    }
                }

                _prefabCache = result.ToArray();
            }
        }
    }

    [Serializable]
    public struct CacheEntry
    {
        public string assetPath;
        public string assetName;
        public ModelSegmentType assetType;

        public CacheEntry(string assetPath, string assetName, ModelSegmentType assetType)
        {
            this.assetPath = assetPath;
            this.assetName = assetName;
            this.assetType = assetType;
        }
    }
}
