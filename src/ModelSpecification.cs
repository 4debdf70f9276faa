/*
 * Top-level description of a model: the root segment's specification plus the model's rotation. It
 * is converted to and from compact JSON with FullSerializer, and can be flattened into a
 * dictionary of parts.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class ModelSpecification
{
    public ModelSegmentSpecification Core;
    public Quaternion rotation;
    public ModelSpecification () { }
    public ModelSpecification(ModelSegment model, bool onlyAttached = true) : this() {
        // Always starts from Root, so passing any segment of a model captures the whole model.
        Core = new ModelSegmentSpecification(model.Root, onlyAttached);
        rotation = model.transform.rotation;
    }

    /// <summary>
    /// One serializer instance is shared by every call to ToJson and FromJson.
    /// </summary>
    private static readonly fsSerializer _serializer = new fsSerializer();
    public string ToJson()
    {
        fsData data = null;
        _serializer.TrySerialize(this, out data);
        return fsJsonPrinter.CompressedJson(data);
    }

    public static ModelSpecification FromJson(string json)
    {
        ModelSpecification mS = null;
        object deserialized = null;
        // Returns null when deserialization produces nothing or something other than a
        // ModelSpecification.
        _serializer.TryDeserialize(fsJsonParser.Parse(json), typeof(ModelSpecification), ref deserialized);
        if (deserialized != null)
        {
            mS = deserialized as ModelSpecification;
        }
        return mS;
    }

    public Dictionary<string, Part> allPartsDictionary()
    {
        if (Core == null) { return new Dictionary<string, Part>(); }

        Dictionary<string, Part> returnValue = Core.allConnectionsDictionary();
        
        // The root part is stored under "Core", after the path-keyed connection entries built from
        // Core.
        returnValue.Add("Core", PartsManager.Instance.partForName(Core.Model));

        return returnValue;
    }
}
