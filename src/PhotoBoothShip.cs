/*
 * Builds the ship shown in the photo booth. On start it loads the current ship specification into
 * the segment and recenters the segment's first child. It then moves the whole segment hierarchy
 * onto the screenshot layer and adds mesh colliders to the rendered meshes. Finally it offsets the
 * model so that the average position of its parts sits at the segment origin. Engine nozzle
 * transforms can be collected afterwards by name through a recursive child search.
 */
using UnityEngine;
using Assets;
using System.Collections.Generic;
using System;

public class PhotoBoothShip : MonoBehaviour {
    public ModelSegment segment;
    /// <summary>
    /// Layer assigned in Start to the segment and every one of its descendants.
    /// </summary>
    private int screenshotLayer = 27;

    // Use this for initialization
    void Start() {
        ModelSpecification spec = GameStateManager.instance.specificationsManager.currentShip;
        if (spec != null)
        {
            // Recentering runs only when a specification was loaded; the layer, collider and
            // centering steps run either way.
            segment.LoadSpecification(spec);
            ModelRecenter.ReCenter(segment.transform.GetChild(0), ModelRecenter.CENTER_MODE.Minimum, true);
        }
        SetLayerRecursively(segment.gameObject, screenshotLayer);
        addColliders();
        positionShipOnCenter();
    }

    private void addColliders()
    {
        // Searches this object's whole hierarchy, not just the segment, so every renderer under it
        // gets a collider built from that object's MeshFilter mesh.
        MeshRenderer[] meshes = this.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach(MeshRenderer mesh in meshes)
        {
            MeshCollider mcol = mesh.gameObject.AddComponent<MeshCollider>();
            mcol.sharedMesh = mesh.gameObject.GetComponent<MeshFilter>().mesh;
        }   

    }

    private void positionShipOnCenter()
    {
        if (segment.transform.childCount > 0)
        {
            Transform child = segment.transform.GetChild(0);
            Vector3 childrenCenter = Vector3.zero;
            // Averages the local positions of the first child's direct children and moves the
            // first child by the negative of that average: children at (2,0,0) and (4,0,0) give
            // (3,0,0), so the child moves to (-3,0,0).
            foreach (Transform c in child)
            {
                childrenCenter += c.localPosition;
            }
            childrenCenter /= child.childCount;
            child.localPosition = -childrenCenter;
        }
        
    }

    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
    public List<Transform> getEnginePositions()
    {
        List<Transform> engines = new List<Transform>();
        // Nozzles are matched by the exact name "Nozzle" anywhere below this transform.
        foreach(Transform ng in FindTransforms(transform.transform, "Nozzle"))
        {
            if(ng != null)
            { 
                engines.Add(ng);                
            }
        }


        return engines;
    }

    private List<Transform> FindTransforms(Transform parent, string name)
    {
        if (parent == null)
        {
            return null;
        }
        // GetComponentInChildren checks the object itself first, so this normally returns parent,
        // and enumerating it visits parent's direct children; each child's own matches are added
        // before the child itself.
        Transform trans = parent.GetComponentInChildren<Transform>();
        List<Transform> list = new List<Transform>();
        if (trans != null)
        {
            foreach (Transform child in parent.GetComponentInChildren<Transform>())
            {
                foreach (Transform sub in FindTransforms(child, name))
                {
                    list.Add(sub);
                }
                if (child.name.Equals(name))
                {
                    list.Add(child);
                }
            }
        }
        return list;
    }
}
