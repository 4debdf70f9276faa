/*
 * A scriptable asset that maps string keys to string arrays and keeps two forms in sync: a
 * serialized JSON text field and a reactive dictionary. Writing ConfigJson parses it through
 * ColorSchemeConfigConverter into a temporary instance and copies that instance's dictionary
 * across. Setting MaterialsForParts re-serializes the dictionary into pretty-printed JSON.
 * OnEnable rebuilds the dictionary from the stored text, and OnDisable drops the subscription and
 * the property so the next access recreates both.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using FullSerializer;
using UniRx;
using UnityEngine;

[Serializable]
[fsObject(Converter = typeof(ColorSchemeConfigConverter))]
public class ColorSchemeConfig : ScriptableObject
{
    public const string DEFAULT_CONFIG_ASSET_PATH = "Prefabs/ColorSchemeConfig";

    [NonSerialized]
    private IDisposable m_materialsForPartsSubscription;

    [NonSerialized]
    private ReactiveProperty<IDictionary<string, string[]>> m_materialsForParts;

    [SerializeField]
    [TextArea(3, 20)]
    private string m_configJson;

    private static readonly ColorSchemeConfigConverter s_converter = new ColorSchemeConfigConverter();



    public static ColorSchemeConfig Load(string assetPath = null)
    {
        // A null path loads from the default resource path; Resources.Load returns null when no
        // asset of this type is found there.
        return Resources.Load<ColorSchemeConfig>(assetPath != null ? assetPath : DEFAULT_CONFIG_ASSET_PATH);
    }



    public ReactiveProperty<IDictionary<string, string[]>> MaterialsForParts
    {
        get
        {
            if (m_materialsForParts == null)
            {
                m_materialsForParts = new ReactiveProperty<IDictionary<string, string[]>>();
                m_materialsForPartsSubscription = m_materialsForParts.Subscribe(value =>
                {
                    // Any non-null value, including one copied in by the ConfigJson setter,
                    // rewrites m_configJson as pretty-printed JSON; a null value or a failed
                    // serialization clears it.
                    if (value != null)
                    {
                        fsData serializedResult;
                        if (s_converter.TrySerialize(this, out serializedResult, typeof(ColorSchemeConfig)).Succeeded)
                        {
                            m_configJson = fsJsonPrinter.PrettyJson(serializedResult);
                        }
                        else
                        {
                            m_configJson = null;
                        }
                    }
                    else
                    {
                        m_configJson = null;
                    }
                });
            }
            return m_materialsForParts;
        }
    }

    public string ConfigJson
    {
        get { return m_configJson; }
        set
        {
            m_configJson = value;
            // Valid text ends up replaced by its pretty-printed re-serialization through the
            // subscription. Unparsable JSON or a failed conversion sets the dictionary to null;
            // when that changes the value, the subscription also nulls the stored text.
            if (value != null)
            {
                fsData data = new fsData();
                if (fsJsonParser.Parse(value, out data).Succeeded)
                {
                    // A throwaway instance receives the parsed dictionary, so this asset's own
                    // property is assigned only once, below.
                    object deserializedScriptableObject = CreateInstance<ColorSchemeConfig>();
                    if (s_converter.TryDeserialize(data, ref deserializedScriptableObject, typeof(ColorSchemeConfig))
                                   .Succeeded)
                    {
                        // NOTE: Set Value so subscription is triggered
                        MaterialsForParts.Value =
                            (deserializedScriptableObject as ColorSchemeConfig).MaterialsForParts.Value;
                    }
                    else
                    {
                        MaterialsForParts.Value = null;
                    }
                    // Runs after either converter outcome so the temporary instance does not
                    // outlive this call.
                    DestroyImmediate(deserializedScriptableObject as ScriptableObject);
                }
                else
                {
                    MaterialsForParts.Value = null;
                }
            }
            else
            {
                MaterialsForParts.Value = null;
            }
        }
    }



    private void OnEnable()
    {
        // Re-running the setter on load turns the serialized text back into the reactive
        // dictionary.
        ConfigJson = m_configJson;
    }
    
    private void OnDisable()
    {
        if (m_materialsForPartsSubscription != null)
        {
            m_materialsForPartsSubscription.Dispose();
            m_materialsForPartsSubscription = null;
            m_materialsForParts = null;
        }
    }



    public static void CreateAsset()
    {
        ScriptableObjectUtility.CreateAsset<ColorSchemeConfig>();
    }
}
