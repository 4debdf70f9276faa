/*
 * On button click, picks for every scene MeshRenderer one ancestor transform and adds it to a list
 * that Update spins each frame.
 */
using System.Collections.Generic;
using LinqTools;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RotateAllMeshes : MonoBehaviour {
  private List<Transform> toRotate = new List<Transform>();

  public Vector3 rotationalVelocity = new Vector3(0, 4, 0);
  public bool attachToButton = true;

  private void Start() {
    if (attachToButton) {
      var button = GetComponent<Button>();
      if (button != null) {
        button.OnClickAsObservable().Subscribe(x => Run()).AddTo(this);
      }
    }
  }

  private void Run() {
    var alwaysRotate = Object.FindObjectsOfType<MeshRenderer>()
      .Select(x => x.transform)
      .Select(x => new []{x}.Concat(x.GetAncestors()).Select(y => Tuple.Create(y, y.GetComponentsInChildren<MeshRenderer>())))
      .Select(x => {
        var max = x.Select(y => y.Item2.Length).Max();
        // The farthest ancestor holding the most meshes wins: counts self 1, parent 3, root 3 pick
        // the root.
        var last = x.LastOrDefault(y => y.Item2.Length == max);
        return last == null ? Enumerable.Empty<Transform>() : new [] {last.Item1};
      })
      .SelectMany(_ => _);
    // Repeated clicks accumulate. Distinct removes repeats, and destroyed transforms are dropped.
    toRotate = toRotate.Concat(alwaysRotate).Distinct().Where(x => x != null && x.gameObject != null).ToList();
  }

	private void Update () {
	  foreach (var transform in toRotate) {
	    if (transform == null) {
	      continue;
	    }

	    // Degrees apply per frame, scaled by timeScale, so rotation stops when the game is paused
	    // at 0.
	    transform.localRotation *=
        Quaternion.Euler(this.rotationalVelocity*Time.timeScale);
	  }
	}
}
