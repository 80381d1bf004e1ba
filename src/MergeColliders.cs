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

                // The box offset is taken through this object's transform, and then each block's
                // world position is added to every corner.
                Vector3 localPos = transform.TransformPoint(box.offset);

                float top = localPos.y + size.y/2;
                float bot = localPos.y - size.y/2;

                float left = localPos.x - (size.x / 2);
                float right = localPos.x + (size.x / 2);

                Vector3 topLeft = new Vector2(left + blocks[i].transform.position.x, top + blocks[i].transform.position.y);
                Vector3 topRight = new Vector2(right + blocks[i].transform.position.x, top + blocks[i].transform.position.y);
                Vector3 botLeft = new Vector2(left + blocks[i].transform.position.x, bot + blocks[i].transform.position.y);
                Vector3 botRight = new Vector2(right + blocks[i].transform.position.x, bot + blocks[i].transform.position.y);

                points.Add(topLeft);
                points.Add(topRight);
                points.Add(botLeft);
                points.Add(botRight);
            }
        }

        poly.points = points.ToArray();
	}
	
}
