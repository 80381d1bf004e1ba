/*
 * Cuts a circular hole at pos through BezierPolygon and spawns snow there. It then flips and
 * rebuilds the mesh with the base ColliderToMesh.
 */
using UnityEngine;

public class DestructibleColliderToMesh : ColliderToMesh {


	public void Destruct(Vector3 pos, float radius, Vector2[] circlePoints, int instanceID) {
		GetComponent<BezierPolygon>().DestroyAndRebuild(pos, radius, circlePoints, instanceID);
		ParticleManager.instance.SpawnSnow(pos);
		Rebuild();
	}

	public void Rebuild() {
		Flip();
		base.Rebuild();
	}
}
