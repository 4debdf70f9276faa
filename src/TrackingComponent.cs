/*
 * Empty MonoBehaviour that AnalyticsManager attaches level-load tracking to.
 */
using UnityEngine;

public class TrackingComponent : MonoBehaviour
{
}
