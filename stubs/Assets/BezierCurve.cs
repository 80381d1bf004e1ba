// Stand-in for the Bezier curve editor asset (global BezierCurve, BezierPoint): child points with handles; points along the curve computed for real.
using System.Collections.Generic;
using UnityEngine;

public partial class BezierCurve : MonoBehaviour
{
    public bool close;
    public int resolution = 30;
    float[] lengths;
    float total;

    // Adds a point at a world position as a new child object and returns it.
    public BezierPoint AddPointAt(Vector3 position)
    {
        var go = new GameObject("Point");
        go.transform.SetParent(transform);
        go.transform.position = position;
        var p = go.AddComponent<BezierPoint>();
        SetDirty();
        return p;
    }

    // The anchor points are this object's child BezierPoints, in child order.
    public BezierPoint[] GetAnchorPoints()
    {
        var list = new List<BezierPoint>();
        foreach (Transform c in transform) { var p = c.GetComponent<BezierPoint>(); if (p != null) list.Add(p); }
        return list.ToArray();
    }

    public void SetDirty() { lengths = null; }

    // t in 0..1 runs along the whole curve by length; within a segment it is that segment's own parameter.
    public Vector3 GetPointAt(float t)
    {
        var pts = GetAnchorPoints();
        if (pts.Length == 0) return transform.position;
        if (pts.Length == 1) return pts[0].position;
        int segs = close ? pts.Length : pts.Length - 1;
        if (lengths == null || lengths.Length != segs)
        {
            lengths = new float[segs]; total = 0;
            for (int i = 0; i < segs; i++) { lengths[i] = SegmentLength(pts[i], pts[(i + 1) % pts.Length]); total += lengths[i]; }
        }
        if (t <= 0 || total <= 0) return pts[0].position;
        if (t >= 1) return close ? pts[0].position : pts[pts.Length - 1].position;
        float d = t * total;
        for (int i = 0; i < segs; i++)
        {
            if (d <= lengths[i] || i == segs - 1)
                return GetPoint(pts[i], pts[(i + 1) % pts.Length], lengths[i] > 0 ? Mathf.Clamp01(d / lengths[i]) : 0);
            d -= lengths[i];
        }
        return pts[pts.Length - 1].position;
    }

    // The cubic from p1 to p2, leaving p1 by its second handle and reaching p2 by its first.
    static Vector3 GetPoint(BezierPoint p1, BezierPoint p2, float t)
    {
        Vector3 a = p1.position, b = p1.globalHandle2, c = p2.globalHandle1, d = p2.position;
        float u = 1 - t;
        return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
    }

    float SegmentLength(BezierPoint p1, BezierPoint p2)
    {
        int steps = Mathf.Max(1, resolution);
        float len = 0; Vector3 last = p1.position;
        for (int i = 1; i <= steps; i++) { var p = GetPoint(p1, p2, i / (float)steps); len += (p - last).magnitude; last = p; }
        return len;
    }
}

public partial class BezierPoint : MonoBehaviour
{
    public enum HandleStyle { Connected, Broken, None }
    public HandleStyle handleStyle;
    Vector3 _handle1, _handle2, lastPosition;

    public Vector3 position { get => transform.position; set { transform.position = value; Dirty(); } }
    public Vector3 localPosition { get => transform.localPosition; set { transform.localPosition = value; Dirty(); } }

    // Handles are offsets from the point; a connected pair stays mirrored; style None draws straight lines.
    public Vector3 handle1
    {
        get => _handle1;
        set { _handle1 = value; if (handleStyle == HandleStyle.Connected) _handle2 = -value; Dirty(); }
    }
    public Vector3 handle2
    {
        get => _handle2;
        set { _handle2 = value; if (handleStyle == HandleStyle.Connected) _handle1 = -value; Dirty(); }
    }
    public Vector3 globalHandle1 => handleStyle == HandleStyle.None ? position : position + _handle1;
    public Vector3 globalHandle2 => handleStyle == HandleStyle.None ? position : position + _handle2;

    void Dirty() { var c = transform.parent != null ? transform.parent.GetComponent<BezierCurve>() : null; if (c != null) c.SetDirty(); }

    // A point moved by its transform marks its curve for re-measuring.
    void Update() { if (transform.position != lastPosition) { lastPosition = transform.position; Dirty(); } }
}
