/*
 * Drives the rect tweener from the picker's visibility: visible sets its global amount to 0, and
 * hidden sets it to 1.
 */
using UnityEngine;
using UniRx;
using System;

public class BlueprintPickerAnimation : MonoBehaviour {

	public BlueprintPicker m_picker;
	public LowPassRectTweener m_tweener;
	
	// Use this for initialization
	void Start () {
		StartReactive();
	}

	protected virtual void StartReactive(){
		m_picker.Visible.Select(x => x?0:1).Subscribe(x => m_tweener.globalAmount = x).AddTo (this);
	}
}
