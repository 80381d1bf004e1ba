// Stand-in for the MegaShapes asset (MegaShape, MegaShapeCircle, MegaTracks): splines of knots held as data; no mesh is built.
using System.Collections.Generic;
using UnityEngine;

public partial class MegaKnot
{
    public Vector3 p, invec, outvec;
}

public partial class MegaSpline
{
    public List<MegaKnot> knots = new List<MegaKnot>();
}

public partial class MegaShape : MonoBehaviour
{
    public List<MegaSpline> splines = new List<MegaSpline>();

    protected virtual void MakeShape() { }

    MegaKnot Knot(int s, int k)
    {
        if (splines.Count == 0) MakeShape();
        return splines[s].knots[k];
    }

    public Vector3 GetKnotPos(int s, int k) => Knot(s, k).p;

    public void SetKnot(int s, int k, Vector3 p, Vector3 invec, Vector3 outvec)
    {
        var knot = Knot(s, k);
        knot.p = p; knot.invec = invec; knot.outvec = outvec;
    }
}

// A circle of the given radius: one closed spline of 4 knots with the usual bezier handle length (r * 0.5523).
public partial class MegaShapeCircle : MegaShape
{
    public float Radius = 1f;

    protected override void MakeShape()
    {
        var sp = new MegaSpline();
        float h = Radius * 0.5523f;
        for (int i = 0; i < 4; i++)
        {
            float a = i * Mathf.PI / 2;
            var p = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * Radius;
            var tangent = new Vector3(-Mathf.Sin(a), Mathf.Cos(a), 0) * h;
            sp.knots.Add(new MegaKnot { p = p, invec = p - tangent, outvec = p + tangent });
        }
        splines.Add(sp);
    }
}

// The track mesh running along a shape; speed is how fast its links move along it.
public partial class MegaTracks : MonoBehaviour
{
    public float speed;
}
