/*
 * Keeps the mission replica preview on while the pointer is pressed on this object, passing true
 * on down and false on up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ReplicaPreviwButtonHeldDown : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	public MissionsBuilderUIReplica missionsReplica;

	public void OnPointerDown(PointerEventData eventData) {
		missionsReplica.replicaPreviewEvent (true);
	}
	public void OnPointerUp(PointerEventData data) {
		missionsReplica.replicaPreviewEvent (false);
	}
}
