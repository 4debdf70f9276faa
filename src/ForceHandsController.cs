/*
 * Drives a hands animator and the object's height from a power stream: values above 0.1 fire
 * "forceStart" once, values at or below 0.1 fire "forceStop" once, and each value moves the object
 * between y -20 and -5.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

public class ForceHandsController : MonoBehaviour
{
	

    public ForceController m_forceController;
    public Animator animatorController;


    private bool animating;

	void Start(){
		this.StartReactive();
	}

	protected virtual void StartReactive(){
		(m_forceController.DisplayPowerWithFalloff)
			.Subscribe (value => {

		if (value <= 0.1){
			if(animating){
				animatorController.SetTrigger("forceStop");
				animating = false;
			}
				
		}else if(value > 0.1){
			if(!animating){
				animatorController.SetTrigger("forceStart");
				animating = true;
			}
		}

		// Lerp clamps its factor to 0..1, so any value from about 0.34 up pins y at -5; for
		// example, value 0.2 gives -20 + 15 * 0.6 = -11.
		this.transform.position = new Vector3(this.transform.position.x, Mathf.Lerp(-20,(-5), value * 3), this.transform.position.z);
			})
			.AddTo (this);
	}

}
