/*
 * Keeps a per-color table of order, pickable flag and name for each BrickColor, and converts it to
 * and from JSON. BrickColorExtras is reached through a lazily created singleton, which loads from
 * Resources or else makes a fresh instance. Its Extras table is built from the BrickColor enum
 * when UseStored is false; otherwise it is parsed from the serialized m_configJson text.
 * BrickColorExtrasConverter writes the table as a JSON object of hex keys mapped to three-element
 * lists, and reads it back into a fresh instance.
 */
using System.Collections.Generic;
using System.IO;
using System;
using FullSerializer;
using LinqTools;
using UnityEngine;

[System.Serializable]
[FullSerializer.fsObjectAttribute(Converter = typeof(BrickColorExtrasConverter))] 
public class BrickColorExtras : ScriptableObject {

  const string ASSET_PATH = "Prefabs/BrickColorExtras";
  static readonly BrickColorExtrasConverter s_converter = new BrickColorExtrasConverter();

  public static bool UseStored { get { return false; } }

  static BrickColorExtras s_instance;

  private static BrickColorExtras Load() {
    return Resources.Load<BrickColorExtras>(ASSET_PATH);
  }

  /// <summary>
  /// The first access loads the asset, or creates an instance when none is found, and caches it in
  /// s_instance.
  /// </summary>
  public static BrickColorExtras Instance {
    get {
      if (s_instance == null) {
        s_instance = Load();
        if (s_instance == null) {
          s_instance = CreateInstance<BrickColorExtras>();
        }
        s_instance.RecreatePrefabIfNeeded();
      }
      return s_instance;
    }
  }

  /// <summary>
  /// Reading Instance runs the lazy load if it has not happened yet.
  /// </summary>
  public static void Refresh() {
    var _ = Instance;
  }

  IDictionary<BrickColor, UniRx.Tuple<int, bool, string>> m_extras;
  public IDictionary<BrickColor, UniRx.Tuple<int, bool, string>> Extras {
    get {
      if (m_extras == null) {
        if (!UseStored) {
          Debug.Log("Using calculated BrickColorExtras");
          // Each enum value maps to a tuple of GetOrder, IsPickable and GetName, in that order,
          // matching the converter's list positions.
          m_extras = Enum.GetValues(typeof(BrickColor)).Cast<BrickColor>().Select(x => UniRx.Tuple.Create(x, UniRx.Tuple.Create(x.GetOrder(), x.IsPickable(), x.GetName()))).ToDictionary(x => x.Item1, x => x.Item2);
        } else {
          Debug.Log("Using stored BrickColorExtras");
          if (m_configJson != null) {
            fsData data = new fsData();
            if (FullSerializer.fsJsonParser.Parse(m_configJson, out data).Succeeded) {
              // A throwaway instance receives the parsed table, which is copied out before the
              // instance is destroyed.
              System.Object obj = CreateInstance<BrickColorExtras>();
              if (s_converter.TryDeserialize(data, ref obj, typeof(BrickColorExtras)).Succeeded) {
                m_extras = (obj as BrickColorExtras).m_extras;
              } else {
                m_extras = null;
              }
              DestroyImmediate(obj as ScriptableObject);
            } else {
              m_extras = null;
            }
          } else {
            // A null result is not cached, so the next read retries the parse.
            m_extras = null;
          }
        }
      }
      return m_extras;
    }
    set {
      m_extras = value;
    }
  }

  [SerializeField, TextArea(3, 20)]
  string m_configJson;

  public void RecreatePrefabIfNeeded() {
  }

  public static void CreateAsset() {
    ScriptableObjectUtility.CreateAsset<BrickColorExtras>();
  }

}

public class BrickColorExtrasConverter : FullSerializer.fsConverter {

  public override bool CanProcess(Type type) {
    return type == typeof(BrickColorExtras);
  }

  public override FullSerializer.fsResult TrySerialize(System.Object instance, out fsData serialized, Type storageType) {
    var extrasObj = (BrickColorExtras)instance;

    var obj = fsData.CreateDictionary();

    foreach (var pair in extrasObj.Extras) {
      var elm = fsData.CreateList();
      elm.AsList.Add(new fsData(pair.Value.Item1));
      elm.AsList.Add(new fsData(pair.Value.Item2));
      elm.AsList.Add(new fsData(pair.Value.Item3));

      // The key is the enum's value as uppercase hex, for example 0x1A2B becomes "1A2B".
      var key = string.Format("{0:X}", (uint)(pair.Key));

      obj.AsDictionary.Add(key, elm);
    }

    serialized = obj;

    return FullSerializer.fsResult.Success;
  }

  public override FullSerializer.fsResult TryDeserialize(fsData storage, ref System.Object instance, Type storageType) {
    // Only a JSON object is accepted, whatever the message text says.
    if (storage.Type != fsDataType.Object) {
      return FullSerializer.fsResult.Fail("Expected string fsData type but got " + storage.Type);
    }

    var extrasObj = (BrickColorExtras)instance;

    var dict = new Dictionary<BrickColor, UniRx.Tuple<int, bool, string>>();

    foreach (var pair in storage.AsDictionary) {
      var elm = pair.Value.AsList;

      var val = UniRx.Tuple.Create((int)elm[0].AsInt64, elm[1].AsBool, elm[2].AsString);
      // The hex key is turned back into a color and matched to the nearest BrickColor, so Add
      // throws if two keys resolve to the same color.
      var key = BrickColorUtils.GetClosest(BrickColorUtils.ToColor32(Convert.ToUInt32(pair.Key, 16)));

      dict.Add(key, val);
    }

    extrasObj.Extras = dict;

    return FullSerializer.fsResult.Success;
  }

  public override System.Object CreateInstance(fsData data, Type storageType) {
    return ScriptableObject.CreateInstance<BrickColorExtras>();
  }
}
