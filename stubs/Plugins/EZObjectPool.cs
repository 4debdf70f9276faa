// Stand-in for the EZObjectPool plug-in: a pool of inactive copies of a template; a copy goes back to the pool when deactivated.
using System.Collections.Generic;
using UnityEngine;

public class EZObjectPool : MonoBehaviour
{
    static readonly Dictionary<string, EZObjectPool> SharedPools = new Dictionary<string, EZObjectPool>();

    GameObject Template;
    string PoolName;
    bool AutoResize;
    bool Shared;
    readonly List<GameObject> ObjectList = new List<GameObject>();

    /// <summary>
    /// Makes a pool of size inactive copies of template (made now when instantiateImmediate, else as
    /// they are asked for). A shared pool is found again by its name while it lives.
    /// </summary>
    public static EZObjectPool CreateObjectPool(GameObject template, string name, int size, bool autoResize, bool instantiateImmediate, bool shared)
    {
        EZObjectPool pool;
        if (shared && SharedPools.TryGetValue(name, out pool) && pool != null) return pool;
        var host = new GameObject(name);
        pool = host.AddComponent<EZObjectPool>();
        pool.Template = template;
        pool.PoolName = name;
        pool.AutoResize = autoResize;
        pool.Shared = shared;
        pool.capacity = size;
        if (instantiateImmediate)
            for (int i = 0; i < size; i++) pool.AddObject();
        if (shared) SharedPools[name] = pool;
        return pool;
    }

    int capacity;

    GameObject AddObject()
    {
        var obj = (GameObject)Instantiate(Template);
        obj.SetActive(false);
        ObjectList.Add(obj);
        return obj;
    }

    /// <summary>Activates a pooled copy at the given place; false when every copy is in use and the pool may not grow.</summary>
    public bool TryGetNextObject(Vector3 position, Quaternion rotation, out GameObject obj)
    {
        ObjectList.RemoveAll(o => o == null);
        obj = null;
        foreach (var o in ObjectList)
            if (!o.activeSelf) { obj = o; break; }
        if (obj == null && (AutoResize || ObjectList.Count < capacity)) obj = AddObject();
        if (obj == null) return false;
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return true;
    }

    void OnDestroy()
    {
        EZObjectPool pool;
        if (Shared && SharedPools.TryGetValue(PoolName, out pool) && pool == this) SharedPools.Remove(PoolName);
    }
}
