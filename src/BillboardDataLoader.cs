/*
 * A component whose Start and Update hooks are empty, so it does nothing.
 */
using UnityEngine;

public class BillboardDataLoader : MonoBehaviour
{

    #region MonoBehaviour
    private void Start()
    {
    }


    private void Update()
    {
    }
    #endregion
}
