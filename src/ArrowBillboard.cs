/*
 * Each frame, copies the alpha of a sibling renderer named "Connector Sprite…" onto this object's
 * material, so the arrow fades with it while keeping its own starting RGB.
 */
using LinqTools;
using UnityEngine;

public class ArrowBillboard : MonoBehaviour {
  
	void Start () {
	  // Enumerating the parent's transform yields this object's siblings, including itself.
	  var parent = transform.parent.Cast<Transform>().FirstOrDefault(x => x.name.StartsWith("Connector Sprite"));
	  if (parent != null) {
	    blueCircle = parent.gameObject.GetComponent<Renderer>().material;
	  }
    arrowMaterial = gameObject.GetComponent<Renderer>().material;
	  colorAlpha = arrowMaterial.color;
	}

  private Material blueCircle;
  private Color colorAlpha;
  private Material arrowMaterial;

  void Update () {
    if (blueCircle != null) {
      colorAlpha.a = blueCircle.color.a;
      arrowMaterial.color = colorAlpha;
    }
  }
}
