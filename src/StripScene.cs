/*
 * Strips the loaded scene of objects and components. Run gathers scene transforms and drops those
 * shielded by preserveSelf or preserveGameObjects. In inclusive mode it destroys each whole object
 * with no preserved component type beneath it, and strips non-preserved components from the rest.
 * It then destroys objects listed in destroyGameObjects or carrying a DeleteTypes component,
 * optionally widened to their roots. Start can hook Run to a Button on the same object.
 */
using MoreLinq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using LinqTools;

/// <summary>
/// シーン（MonoBehaviour）のオブジェクトとコンポーネントを削除するスクリプトです。
/// </summary>
public class StripScene : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// WithAncestorsOnly filters out transforms whose ancestors from TransformAncestry.GetAncestors
    /// include this transform. WithEntireHierarchy filters out every transform sharing this
    /// object's root.
    /// </summary>
    public enum PreserveSelf
    {
        No = 0,
        WithAncestorsOnly = 1,
        WithEntireHierarchy = 2,
    }

    public PreserveSelf preserveSelf = PreserveSelf.WithEntireHierarchy;
    public bool attachToButton = true;
    public bool inclusiveMode = true;
    public GameObject[] preserveGameObjects = new GameObject[]
    {
    };

    /// <summary>
    /// Assembly-qualified type names. Matching uses IsAssignableFrom, so subclasses also count; for
    /// example, UIBehaviour covers UI components derived from it.
    /// </summary>
    public string[] preserveComponents = new string[]
    {
        "UnityEngine.Camera, UnityEngine",
        "UnityEngine.Light, UnityEngine",
        "UnityEngine.MeshRenderer, UnityEngine",
        "UnityEngine.MeshFilter, UnityEngine",
        "UnityEngine.EventSystems.EventSystem, UnityEngine.UI",
        "UnityEngine.EventSystems.BaseInputModule, UnityEngine.UI",
        "UnityEngine.EventSystems.UIBehaviour, UnityEngine.UI" ,
        "UnityEngine.Canvas, UnityEngine",
        "UnityEngine.CanvasRenderer, UnityEngine",
    };

    public GameObject[] destroyGameObjects = new GameObject[] { };
    public string[] deleteGameObjectsWithComponents = new string[] { };
    public bool deleteGameObjectRoots = true;

    private Type[] _preserveTypes;

    /// <summary>
    /// Built on first access and cached, so later edits to preserveComponents are ignored. Names
    /// that fail to resolve or throw become null and are removed.
    /// </summary>
    public Type[] PreserveTypes
    {
        get
        {
            if (_preserveTypes == null)
            {
                _preserveTypes = preserveComponents.Select(x =>
                {
                    try
                    {
                        return Type.GetType(x);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }).Where(x => x != null).ToArray();
            }

            return _preserveTypes;
        }
    }

    private Type[] _deleteTypes;

    /// <summary>
    /// Same lazy, cached resolution as PreserveTypes, over deleteGameObjectsWithComponents.
    /// </summary>
    public Type[] DeleteTypes
    {
        get
        {
            if (_deleteTypes == null)
            {
                _deleteTypes = deleteGameObjectsWithComponents.Select(x =>
                {
                    try
                    {
                        return Type.GetType(x);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }).Where(x => x != null).ToArray();
            }

            return _deleteTypes;
        }
    }

    #endregion

    #region UnityMessage

    void Start()
    {
        if (attachToButton)
        {
            var button = this.GetComponent<Button>();
            // Without a Button here, Run must be called directly. AddTo ties the subscription's
            // lifetime to this component.
            if (button != null)
            {
                button.OnClickAsObservable().Subscribe(x =>
                {
                    Run();
                }).AddTo(this);
            }
        }
    }

    #endregion

    #region Method
    public void Run()
    {
        Run(debugLog: false);
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive and hidden objects; only transforms with no hide
    /// flags are kept.
    /// </summary>
    public static IEnumerable<Transform> GetAllSceneTransforms()
    {
        return Resources.FindObjectsOfTypeAll<Transform>().Where(x => x != null && x.gameObject != null && x.hideFlags == HideFlags.None);
    }

    public void Run(bool debugLog)
    {
        // The last filter skips a transform when any transform under its root, inactive ones
        // included, is in preserveGameObjects. One preserved object therefore shields its whole
        // root hierarchy from every later step.
        var transforms = GetAllSceneTransforms()
        .Where(x => (preserveSelf != PreserveSelf.WithAncestorsOnly) || !TransformAncestry.GetAncestors(x.transform).Any(y => y == this.transform))
        .Where(x => (preserveSelf != PreserveSelf.WithEntireHierarchy) || (x.transform.root != this.transform.root))
        .Where(x => !x.root.GetComponentsInChildren<Transform>(true).Any(y => preserveGameObjects.Any(z => z.transform == y)))
        .ToArray();

        if (inclusiveMode)
        {
            foreach (var item in transforms)
            {
                if (item == null || item.gameObject == null)
                {
                    continue;
                }

                // Checks the object and all its children. A parent whose child holds a Camera is
                // therefore kept, but it loses its own non-preserved components.
                var destroyEntireObject = !item.GetComponentsInChildren<Component>(true)
                    .Any(component => PreserveTypes
                        .Any(preserveType => preserveType.IsAssignableFrom(component.GetType()))
                    );

                if (destroyEntireObject)
                {
                    if (debugLog)
                    {
                        Debug.Log("Destroy entire object: " + item.name);
                    }
                    UnityEngine.Object.Destroy(item.gameObject);
                }
                else
                {
                    // Transform is excluded because a GameObject's Transform cannot be destroyed
                    // on its own.
                    item.GetComponents<Component>()
                        .Where(x => !typeof(Transform).IsAssignableFrom(x.GetType()))
                        .Where(x => !PreserveTypes.Any(y => y.IsAssignableFrom(x.GetType())))
                        .ForEach(x =>
                        {
                            if (debugLog)
                            {
                                Debug.Log("Destroy Component " + x.GetType() + " of " + x.gameObject.name);
                            }
                            UnityEngine.Object.Destroy(x);
                        });
                }
            }
        }

        // Runs whatever inclusiveMode is set to. It uses the already-filtered transforms, so
        // shielded objects are never targets here.
        var gameObjectsToDestroy1 = transforms
            .Where(x => x != null && x.gameObject != null && destroyGameObjects.Any(y => x.gameObject == y))
            .Select(x => x.gameObject);

        var gameObjectsToDestroy2 = transforms
            .SelectMany(x => x.GetComponents<Component>())
            .Where(x =>
                DeleteTypes.Any(y =>
                {
                    var result = y.IsAssignableFrom(x.GetType());
                    if (result && debugLog)
                    {
                        Debug.Log("Delete " + x.gameObject.name + " because " + y.Name);
                    }
                    return result;
                })
            )
            .Select(x => x.gameObject);

        // Duplicates are removed before widening to roots. For example, with deleteGameObjectRoots
        // on, two targeted children of one root both map to that root and it is destroyed twice.
        // This second shield check omits inactive descendants, so only active preserved
        // descendants protect a root here.
        gameObjectsToDestroy1
            .Concat(gameObjectsToDestroy2)
            .Distinct()
            .Select(x => (deleteGameObjectRoots ? x.transform.root.gameObject:x))
            .ToArray()
            .Where(x => !x.GetComponentsInChildren<Transform>().Any(y => preserveGameObjects.Any(z => z.transform == y)))
            .ForEach(x =>
            {
                // Skips entries that are null.
                if (x != null)
                {
                    if (debugLog)
                    {
                        Debug.Log("Destroy GameObject " + x.name);
                    }

                    UnityEngine.Object.Destroy(x);
                }
            });
    }

    #endregion
}
