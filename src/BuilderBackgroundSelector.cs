/*
 * Toggles scene objects by whether the controller has a current mission: mission objects are
 * active while one is set, and hangar objects while it is null.
 */
using UnityEngine;
using UniRx;
using LinqTools;

public class BuilderBackgroundSelector : MonoBehaviour {
	public MissionsBuilderController m_controller;
	public GameObject[] m_missionObjects = new GameObject[0];
	public GameObject[] m_hangarObjects = new GameObject[0];

	// Use this for initialization
	void Start () {
		StartReactive();
	}
	
	protected virtual void StartReactive(){
		// Each new mission value emits one (object, active) pair per object, mission objects first
		// and hangar objects after.
		m_controller.CurrentMission
		.Select(x => x != null)
		.SelectMany(
			hasMission => Observable.Concat(
				m_missionObjects.Select(
					obj => Tuple.Create(obj, hasMission)
				).ToList().ToObservable(),
				m_hangarObjects.Select(
					obj => Tuple.Create(obj, !hasMission)
				).ToList().ToObservable()
			)
		)
		.Subscribe(x => x.Item1.SetActive(x.Item2))
		.AddTo(this);
	}
}
