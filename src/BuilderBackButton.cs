/*
 * Enables the back buttons whenever the builder or picker becomes active, and sends one click,
 * made while no load is running, to the core selection's Back.
 */
using UnityEngine;
using UniRx;
using LinqTools;
using System;
using UnityEngine.UI;

public class BuilderBackButton : MonoBehaviour {
	public CoreSelectionTransition coreSelection;
	public Button[] m_buttons;

	// Use this for initialization
	void Start () {
		StartReactive ();
	}
	
	protected void StartReactive(){
		coreSelection.BuilderActive.DistinctUntilChanged().Where(x => x).Merge(
			coreSelection.PickerActive.DistinctUntilChanged().Where(x => x)
		)
		.SelectMany(x => m_buttons)
		.Subscribe(x => x.enabled = true)
		.AddTo(this);

		// The click streams all fall into one group and are merged, so a click on any button
		// counts; First then ends the subscription after one accepted click.
		m_buttons.Select(
			x => x.OnClickAsObservable()
		).GroupBy(x => Unit.Default)
		.Select(
			x => x.Merge()
		)
		.FirstOrDefault()
		.Where(
			x => !GameStateManager.instance.IsCurrentlyLoading
		)
		.First().Subscribe(
			x => OnClick()
		).AddTo(this);
	}

	protected virtual void OnClick(){
		coreSelection.Back();
	}
}
