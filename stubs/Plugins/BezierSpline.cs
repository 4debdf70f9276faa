// Stand-in for a Bezier spline component: a curve through control points (a list, or the children's positions), points and directions in world space.
using System.Collections.Generic;
using UnityEngine;

public class BezierSpline : MonoBehaviour
{
    /// <summary>Control points in the spline's local space: 3n+1 points make n cubic pieces, other counts one curve of that degree.
    /// When empty, the children's positions are the control points.</summary>
    public Vector3[] points = new Vector3[0];

    List<Vector3> WorldPoints()
    {
        var list = new List<Vector3>();
        if (points != null && points.Length > 0)
        {
            foreach (var p in points) list.Add(transform.TransformPoint(p));
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i).position);
        }
        if (list.Count == 0) list.Add(transform.position);
        return list;
    }

    /// <summary>The piece of the curve t falls on and t within it.</summary>
    static List<Vector3> Piece(List<Vector3> all, ref float t)
    {
        t = Mathf.Clamp01(t);
        if (all.Count < 4 || (all.Count - 1) % 3 != 0) return all;
        int pieces = (all.Count - 1) / 3;
        float scaled = t * pieces;
        int i = Mathf.Min((int)scaled, pieces - 1);
        t = scaled - i;
        return all.GetRange(i * 3, 4);
    }

    /// <summary>De Casteljau: the point of the Bezier curve with these control points at t.</summary>
    static Vector3 Evaluate(List<Vector3> p, float t)
    {
        var work = new List<Vector3>(p);
        for (int n = work.Count - 1; n > 0; n--)
            for (int i = 0; i < n; i++) work[i] = work[i] + (work[i + 1] - work[i]) * t;
        return work[0];
    }

    public Vector3 GetPoint(float t)
    {
        var piece = Piece(WorldPoints(), ref t);
        return Evaluate(piece, t);
    }

    public Vector3 GetLastPoint()
    {
        return GetPoint(1f);
    }

    /// <summary>The unit tangent at t (the derivative is the curve of the point differences).</summary>
    public Vector3 GetDirection(float t)
    {
        var piece = Piece(WorldPoints(), ref t);
        if (piece.Count < 2) return transform.forward;
        var diffs = new List<Vector3>();
        for (int i = 0; i + 1 < piece.Count; i++) diffs.Add(piece[i + 1] - piece[i]);
        return Evaluate(diffs, t).normalized;
    }
}
