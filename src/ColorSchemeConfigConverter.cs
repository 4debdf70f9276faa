/*
 * A FullSerializer converter for ColorSchemeConfig. It writes the MaterialsForParts dictionary as
 * a JSON object whose values are lists of strings, and reads such an object back into a new
 * dictionary on the target instance. CreateInstance supplies the object through
 * ScriptableObject.CreateInstance, since scriptable objects are not built with constructors.
 */
using FullSerializer;
using System;
using System.Collections.Generic;

public class ColorSchemeConfigConverter : fsConverter
{
    public override bool CanProcess(Type type)
    {
        return type == typeof(ColorSchemeConfig);
    }

    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
    {
        ColorSchemeConfig scheme = (ColorSchemeConfig)instance;
        fsData result = fsData.CreateDictionary();
        // Expects a non-null dictionary; ColorSchemeConfig calls this only after checking its
        // value for null.
        foreach (KeyValuePair<string, string[]> pair in scheme.MaterialsForParts.Value)
        {
            fsData list = fsData.CreateList();
            foreach (string path in pair.Value)
            {
                list.AsList.Add(new fsData(path));
            }
            result.AsDictionary.Add(pair.Key, list);
        }
        serialized = result;
        return fsResult.Success;
    }

    public override fsResult TryDeserialize(fsData storage, ref object instance, Type storageType)
    {
        // Rejects any top-level value that is not a JSON object.
        if (storage.Type != fsDataType.Object)
        {
            return fsResult.Fail("Expected string fsData type but got " + storage.Type);
        }
        
        ColorSchemeConfig scheme = (ColorSchemeConfig)instance;
        Dictionary<string, string[]> materialsForParts = new Dictionary<string, string[]>();
        foreach (KeyValuePair<string, fsData> pair in storage.AsDictionary)
        {
            List<string> paths = new List<string>();
            // Each entry is read as a list of strings, so {"a": ["x","y"]} becomes key a mapped to
            // the array x, y.
            foreach (fsData d in pair.Value.AsList)
            {
                paths.Add(d.AsString);
            }
            materialsForParts.Add(pair.Key, paths.ToArray());
        }
        
        // Assigning Value fires the instance's own subscription, which re-serializes the instance
        // into its JSON text.
        scheme.MaterialsForParts.Value = materialsForParts;
        
        return fsResult.Success;
    }

    public override object CreateInstance(fsData data, Type storageType)
    {
        return ColorSchemeConfig.CreateInstance<ColorSchemeConfig>();
    }
}
