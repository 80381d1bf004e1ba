/*
 * At start, gathers the BoxCollider2D of every object tagged Terrain and rebuilds this object's
 * PolygonCollider2D so that each box becomes its own four-point path in this object's local space.
 */
using UnityEngine;
using System.Collections.Generic;

public class MergeColliders : MonoBehaviour {

    PolygonCollider2D poly;

    List<Vector2> points;

	// Use this for initialization
	void Start () {
        points = new List<Vector2>();
        poly = GetComponent<PolygonCollider2D>();
        GameObject[] blocks = GameObject.FindGameObjectsWithTag("Terrain");

        for(int i = 0; i < blocks.Length; i++)
        {
            BoxCollider2D box = blocks[i].GetComponent<BoxCollider2D>();

            if(box != null)
            {
                Vector2 size = box.size;
                Vector3 offset = new Vector3(box.offset.x, box.offset.y, 0);

                // Corners are built in the block's local space, then taken through the block's
                // transform into world space and from there into this object's local space.
                Vector3 localPos = box.offset;

                // For a box of size (2,1) and zero offset, top and bottom are 0.5 and -0.5, and
                // left and right are -1 and 1.
                float top = localPos.y + size.y/2;
                float bot = localPos.y - size.y/2;

                float left = localPos.x - (size.x / 2);
                float right = localPos.x + (size.x / 2);

                Vector3 topLeft = transform.InverseTransformPoint(blocks[i].transform.TransformPoint(new Vector2(left, top)));
                Vector3 topRight = transform.InverseTransformPoint(blocks[i].transform.TransformPoint(new Vector2(right, top)));
                Vector3 botLeft = transform.InverseTransformPoint(blocks[i].transform.TransformPoint(new Vector2(left, bot)));
                Vector3 botRight = transform.InverseTransformPoint(blocks[i].transform.TransformPoint(new Vector2(right, bot)));

                // Corners are added top-left, top-right, bottom-right, bottom-left, so path p is
                // exactly list entries 4p to 4p+3.
                points.Add(topLeft);
                points.Add(topRight);
                points.Add(botRight);
                points.Add(botLeft);
            }
        }

        // With no boxes, the collider ends up with no paths.
        poly.pathCount = points.Count / 4;
        for (int p = 0; p < poly.pathCount; p++)
        {
            poly.SetPath(p, points.GetRange(p * 4, 4).ToArray());
        }
	}
	
}
