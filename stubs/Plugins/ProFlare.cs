// Stand-in for the ProFlare lens-flare plug-in: a component holding the flare settings the game sets (no rendering).
using UnityEngine;

public class ProFlare : MonoBehaviour
{
    public float GlobalScale = 100f;
    public Color GlobalTintColor = Color.white;
    public bool RaycastPhysics;
}
