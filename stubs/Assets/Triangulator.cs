// Stand-in for the Triangulator helper script: triangulates a simple polygon by ear clipping, for real.
using System.Collections.Generic;
using UnityEngine;

public partial class Triangulator
{
    readonly Vector2[] points;

    public Triangulator(Vector2[] points) { this.points = points ?? new Vector2[0]; }

    // Index triples into the points, each triangle wound clockwise (front-facing to a camera looking along +z).
    public int[] Triangulate()
    {
        var result = new List<int>();
        int n = points.Length;
        if (n < 3) return result.ToArray();
        var v = new List<int>();
        for (int i = 0; i < n; i++) v.Add(i);
        if (Area() > 0) v.Reverse(); // work clockwise
        while (v.Count > 3)
        {
            bool clipped = false;
            for (int i = 0; i < v.Count; i++)
            {
                int a = v[(i + v.Count - 1) % v.Count], b = v[i], c = v[(i + 1) % v.Count];
                if (!IsEar(a, b, c, v)) continue;
                result.Add(a); result.Add(b); result.Add(c);
                v.RemoveAt(i);
                clipped = true;
                break;
            }
            if (clipped) continue;
            // No ear (collinear or self-touching points): drop a straight corner, which adds no area, or else
            // clip the first corner anyway so the loop ends.
            int straight = -1;
            for (int i = 0; i < v.Count && straight < 0; i++)
                if (Cross(points[v[(i + v.Count - 1) % v.Count]], points[v[i]], points[v[(i + 1) % v.Count]]) == 0) straight = i;
            if (straight < 0) { result.Add(v[v.Count - 1]); result.Add(v[0]); result.Add(v[1]); straight = 0; }
            v.RemoveAt(straight);
        }
        if (v.Count == 3) { result.Add(v[0]); result.Add(v[1]); result.Add(v[2]); }
        return result.ToArray();
    }

    // Signed area: positive when the points run counter-clockwise.
    float Area()
    {
        float a = 0;
        for (int p = points.Length - 1, q = 0; q < points.Length; p = q++)
            a += points[p].x * points[q].y - points[q].x * points[p].y;
        return a * 0.5f;
    }

    static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

    bool IsEar(int a, int b, int c, List<int> v)
    {
        Vector2 A = points[a], B = points[b], C = points[c];
        if (Cross(A, B, C) >= 0) return false; // must be a convex (clockwise) corner
        foreach (int k in v)
        {
            if (k == a || k == b || k == c) continue;
            Vector2 P = points[k];
            if (P == A || P == B || P == C) continue;
            if (Cross(A, B, P) <= 0 && Cross(B, C, P) <= 0 && Cross(C, A, P) <= 0) return false;
        }
        return true;
    }
}
