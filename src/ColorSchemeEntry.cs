/*
 * One saved colour scheme: its colours and the material list it applies to.
 */
using UnityEngine;

public class ColorSchemeEntry : object
{
	public string[] TargetMaterials;
	public Color32[] Colors;
}
