/*
 * Derives the playable bounds from four edge colliders, each pulled inward by buffer, writes them
 * into TerrainManager's limits and draws the resulting rectangle as a red gizmo. Start publishes
 * the bounds and then turns all four colliders into triggers.
 */
using UnityEngine;

public class BlastZone : MonoBehaviour
{
    public BoxCollider2D xMin, yMin, xMax, yMax;
    public float buffer;

    private void Start()
    {
        UpdateEdges();

        xMin.isTrigger = true;
        xMax.isTrigger = true;
        yMin.isTrigger = true;
        yMax.isTrigger = true;
    }

    /// <summary>
    /// Public, so the limits can be published again after the edge objects move. For example, xMin
    /// at -20 with buffer 2 gives TerrainManager.xMin = -18.
    /// </summary>
    public void UpdateEdges()
    {
        TerrainManager.instance.xMin = GetSide(Side.West).x;
        TerrainManager.instance.xMax = GetSide(Side.East).x;
        TerrainManager.instance.yMin = GetSide(Side.South).y;
        TerrainManager.instance.yMax = GetSide(Side.North).y;
    }

    /// <summary>
    /// Returns a vector with only that side's axis set, so adding a west result and a south result
    /// gives the south-west corner.
    /// </summary>
    private Vector3 GetSide(Side side)
    {
        if(side == Side.West)
        {
            Vector3 pos = xMin.transform.position;
            return new Vector3(pos.x + buffer, 0f, 0f);
        }
        else if(side == Side.South)
        {
            return new Vector3(0f, yMin.transform.position.y + buffer, 0f);
        }
        else if(side == Side.East)
        {
            Vector3 pos = xMax.transform.position;
            return new Vector3(pos.x - buffer, 0f, 0f);
        }
        else if(side == Side.North)
        {
            return new Vector3(0f, yMax.transform.position.y - buffer, 0f);
        }
        return Vector3.zero;
    }

    public enum Side { West, South, East, North }

    private void OnDrawGizmos()
    {
        Vector3 SW = GetSide(Side.West) + GetSide(Side.South);
        Vector3 NW = GetSide(Side.West) + GetSide(Side.North);
        Vector3 SE = GetSide(Side.East) + GetSide(Side.South);
        Vector3 NE = GetSide(Side.East) + GetSide(Side.North);

        Gizmos.color = Color.red;

        Gizmos.DrawLine(SE, SW);
        Gizmos.DrawLine(SE, NE);
        Gizmos.DrawLine(NE, NW);
        Gizmos.DrawLine(NW, SW);
    }
}
