using System.Collections.Generic;
using LinqTools;
using UnityEngine;

public partial class ModelSegment
{
    /// <summary>
    /// Builds a saved specification's connectors onto a segment: each named connector gets its
    /// part (with the saved palette), is marked attached and has its own connectors built in turn.
    /// Connectors the segment lacks and parts that cannot be loaded are skipped.
    /// </summary>
    private static void LoadConnectors(ModelSegment segment, Dictionary<string, ModelSegmentSpecification> connectors)
    {
        if (segment == null || connectors == null)
        {
            return;
        }
        foreach (var entry in connectors)
        {
            var connector = segment.Connectors.FirstOrDefault(x => x != null && x.name == entry.Key);
            if (connector == null || entry.Value == null)
            {
                continue;
            }
            var prefab = LoadPrefab(segment.prefabAssetPath, entry.Value.Model);
            if (segment.ConnectSegment(connector, prefab, entry.Value) == null)
            {
                continue;
            }
            var container = GetContainer(connector);
            if (container != null)
            {
                container.Attached.Value = true;
            }
            LoadConnectors(GetCurrentSegment(connector), entry.Value.Connectors);
        }
    }
}
