/*
 * A tree that describes an assembled model: a model name, a child specification per connector
 * name, and a colour palette. The segment constructor builds the tree recursively from live
 * segments. The other methods flatten the tree into part-name lists, path-keyed part dictionaries,
 * and colour lists.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using MoreLinq;
using UnityEngine;

public class ModelSegmentSpecification
{
    public string Model;
    public Dictionary<string, ModelSegmentSpecification> Connectors = new Dictionary<string,ModelSegmentSpecification>();
    public ModelSegmentColorScheme.PaletteEntry[] Palette = new ModelSegmentColorScheme.PaletteEntry[0];

    public ModelSegmentSpecification() {}

    public ModelSegmentSpecification(ModelSegment segment, bool onlyAttached = true) : this()
    {
        Model = segment.Model.Value.name;

        segment.Connectors.ForEach(x =>
        {
            var connectedSegment = ModelSegment.GetCurrentSegment(x);
            if(connectedSegment != null)
            {
                // With onlyAttached true, connectors that hold a segment but are not attached are
                // dropped along with their whole subtree.
                if(!onlyAttached || ModelSegment.IsAttached(x))
                {
                    Connectors.Add(x.name, new ModelSegmentSpecification(connectedSegment, onlyAttached));
                }
            }
        });

        var colorSchemeComponent = ModelSegmentColorScheme.Get(segment);
        // After this constructor, Palette is never null; it is empty when the segment has no
        // scheme or palette.
        Palette = (colorSchemeComponent != null && colorSchemeComponent.Palette != null) ? colorSchemeComponent.Palette : new ModelSegmentColorScheme.PaletteEntry[0];
    }

    /// <summary>
    /// Post-order: descendants come before this node's Model, and duplicate names are kept.
    /// </summary>
    public List<string> allPartsList()
    {
        List<string> parts = new List<string>();
        foreach (var mS in Connectors.Values)
        {
            parts.AddRange(mS.allPartsList());
        }

        parts.Add(Model);
        return parts;
    }

    public Dictionary<string, Part> allConnectionsDictionary(bool includeName = false, string baseKey = "")
    {
        // Keys grow along the path. For a root "Hull" with connector "L" holding "Wing", the entry
        // is "Hull-L", or "Hull-L-Wing" with includeName. The child's own connectors then produce
        // "Hull-L-Wing-X".
        baseKey += (baseKey.Length == 0) ? Model : "-" + Model;
        Dictionary<string, Part> returnValue = new Dictionary<string, Part>();
        foreach (var kv in Connectors)
        {
            string key = baseKey + "-" + kv.Key;
            // Descendant entries are merged first, keeping the first value for any repeated key;
            // the direct child is added afterwards with Add.
            MergeDictionaries(returnValue, kv.Value.allConnectionsDictionary(includeName, key));
            returnValue.Add(key + (includeName ? "-" + kv.Value.Model : string.Empty), PartsManager.Instance.partForName(kv.Value.Model));
        }
        return returnValue;
    }

    public List<BrickColor> allColorsOnShip()
    {
        var colors = new List<BrickColor>();

        foreach (var mS in Connectors.Values)
        {
            colors.AddRange(mS.allColorsOnShip());
        }

        // Only the first three palette entries count, and only colours not already gathered from
        // children are added. Children's lists are appended without this check.
        colors.AddRange(Palette.Take(3).Select(x => x.BrickColor).Where(x => !colors.Contains(x)).ToList());

        return colors;
    }

    void MergeDictionaries<TKey, TValue>(Dictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
    {
        // Entries already in first win; missing dictionaries make this a no-op.
        if (second == null || first == null) return;
        foreach (var item in second)
            if (!first.ContainsKey(item.Key)) first.Add(item.Key, item.Value);
    }
}
