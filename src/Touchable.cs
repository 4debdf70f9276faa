/*
 * A UI graphic that reports every raycast as a hit and draws no geometry, so it can catch pointer
 * input over its area while staying invisible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Touchable : Graphic
{
	public override bool Raycast(Vector2 sp, Camera eventCamera)
	{
		return true;
	}

	protected override void OnFillVBO(List<UIVertex> vbo)
	{
		Debug.Log("OnFillVBO");
		if (vbo.Count > 0)
			vbo.Clear();
	}

	protected override void OnPopulateMesh(Mesh m)
	{
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
	}

	public override void Rebuild(CanvasUpdate update)
	{
	}

	protected override void UpdateMaterial()
	{
	}

	protected override void UpdateGeometry()
	{
	}
}
