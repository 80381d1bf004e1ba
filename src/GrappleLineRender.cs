using UnityEngine;

/// <summary>
/// Draws the grapple rope of a tank. While the hook flies, Player.StartGrapple moves the line
/// itself; once the hook sticks, SetPoints hands the line to this component, which then draws the
/// rope through chain every frame: chain[0] is the hooked end, the links follow, and the last slot
/// holds the tank's end (cleared when the grapple is let go, which hides the rope).
/// </summary>
public class GrappleLineRender : MonoBehaviour
{
    public LineRenderer lr;
    /// <summary>
    /// Hook end first, tank end last. Player fills six slots: the hook, four links and the tank.
    /// </summary>
    public Transform[] chain = new Transform[6];
    /// <summary>
    /// The direction the hook flew in; the hook's tip is drawn 0.2 along it, into the surface it hit.
    /// </summary>
    [HideInInspector]
    public Vector3 normal;

    bool attached;
    Vector3[] points = new Vector3[0];

    void Awake()
    {
        if (lr == null)
        {
            lr = GetComponent<LineRenderer>();
        }
        if (chain == null || chain.Length < 6)
        {
            chain = new Transform[6];
        }
    }

    /// <summary>
    /// Called when the hook sticks, before the new links are put into chain: forgets the links of
    /// the last rope and starts drawing through the chain.
    /// </summary>
    public void SetPoints()
    {
        for (int i = 0; i < chain.Length; i++)
        {
            chain[i] = null;
        }
        attached = true;
        lr.useWorldSpace = true;
    }

    void LateUpdate()
    {
        if (!attached || lr == null)
        {
            return;
        }
        // Letting go clears the tank's end; the rope is then hidden until the next hook sticks.
        if (chain[chain.Length - 1] == null)
        {
            attached = false;
            lr.enabled = false;
            return;
        }

        int count = 0;
        Vector3[] anchors = new Vector3[chain.Length];
        for (int i = 0; i < chain.Length; i++)
        {
            if (chain[i] != null)
            {
                anchors[count++] = AnchorOf(chain[i]);
            }
        }
        if (count < 2)
        {
            return;
        }

        // Points drawn between two chain entries, so the rope sags smoothly instead of in straight pieces.
        const int smoothing = 4;
        int total = (count - 1) * smoothing + 2;
        if (points.Length != total)
        {
            points = new Vector3[total];
        }
        points[0] = anchors[0] + normal.normalized * 0.2f;
        int n = 1;
        for (int i = 0; i < count - 1; i++)
        {
            Vector3 p0 = anchors[Mathf.Max(i - 1, 0)];
            Vector3 p1 = anchors[i];
            Vector3 p2 = anchors[i + 1];
            Vector3 p3 = anchors[Mathf.Min(i + 2, count - 1)];
            for (int s = 0; s < smoothing; s++)
            {
                points[n++] = CatmullRom(p0, p1, p2, p3, (float)s / smoothing);
            }
        }
        points[n] = anchors[count - 1];

        lr.positionCount = total;
        lr.SetPositions(points);
        lr.enabled = true;
    }

    /// <summary>
    /// A link hangs the rope from its spring joint's anchor (the hooked body holds it at the hit
    /// point); anything else from its position.
    /// </summary>
    static Vector3 AnchorOf(Transform t)
    {
        SpringJoint2D joint = t.GetComponent<SpringJoint2D>();
        if (joint != null)
        {
            return t.TransformPoint(joint.anchor);
        }
        return t.position;
    }

    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * ((2 * p1) + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (-p0 + 3 * p1 - 3 * p2 + p3) * t3);
    }
}
