/*
 * Builds one garage ship object per user model specification and lines them up along the local x
 * axis under this transform. Reload throws away the previously built ships and the cached
 * specification list, then rebuilds both in the order the specifications manager returns them.
 * Each ship gets a model loaded from its specification and a glow tracker sharing this container's
 * fade and glow materials. Its model is then recentred.
 */
using System.Collections.Generic;
using UnityEngine;
using LinqTools;
using MoreLinq;

public class Garage3DShipContainer : MonoBehaviour 
{
    public List<ModelSpecification> modelSpecifications = new List<ModelSpecification>();

    public GameObject obj;

    public List<GameObject> ships = new List<GameObject>();
    
    public Material m_fadeMaterial;
    public Material m_glowMaterial;

    public void Reload()
    {
        modelSpecifications.Clear();
        Transform[] curObjects = gameObject.GetComponentsInChildren<Transform>();
        // Destroy is deferred to the end of the frame, so the old ships can coexist with the new
        // ones for the rest of this frame.
        ships.ForEach(Destroy);
        ships.Clear();

        int curShip = 0;
        foreach (ModelSpecification spec in GameStateManager.instance.specificationsManager.userModelSpecifications)
        {
            modelSpecifications.Add(spec);

            GameObject shipObject = Instantiate(obj) as GameObject;
            ModelSegment model = shipObject.AddComponent<ModelSegment>();
            var glowTracker = shipObject.gameObject.AddComponent<ModelSegmentGlowTracker>();
            glowTracker.modelRoot = model;
            glowTracker.fadeMaterial = m_fadeMaterial;
            glowTracker.glowMaterial = m_glowMaterial;
            
            shipObject.transform.parent = transform;
            // Ships sit one unit apart by list position, e.g. the third specification lands at
            // local x = 2.
            shipObject.transform.localPosition = Vector3.right * curShip;

            ships.Add(shipObject);

            model.LoadSpecification(spec);

            // Box colliders are added to every renderer only for the duration of the ReCenter call
            // and are destroyed right after it.
            var boxColliders = model.GetComponentsInChildren<MeshRenderer>()
				.Select(x => x.gameObject.AddComponent<BoxCollider>())
				.ToArray();

            ModelRecenter.ReCenter((model.gameObject.transform.GetChild(0)), ModelRecenter.CENTER_MODE.Minimum, true);
			boxColliders.ForEach(Destroy);

            curShip++;
        }
    }
    
}
