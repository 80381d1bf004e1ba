// Stand-in for the NormalSolver helper script: recalculates a mesh's normals, smoothing across faces that meet within the given angle.
using System.Collections.Generic;
using UnityEngine;

public static partial class NormalSolver
{
    // Each vertex takes the area-weighted sum of the normals of the faces that touch its position and lie within
    // `angle` degrees of a face that uses the vertex itself (0 gives flat faces, 180 smooths every shared corner).
    public static void RecalculateNormals(Mesh mesh, float angle)
    {
        Vector3[] verts = mesh.vertices;
        int[] tris = mesh.triangles;
        int faces = tris.Length / 3;
        var faceNormal = new Vector3[faces];
        var facesAtPos = new Dictionary<Vector3, List<int>>();
        var facesOfVert = new List<int>[verts.Length];
        for (int f = 0; f < faces; f++)
        {
            Vector3 a = verts[tris[3 * f]], b = verts[tris[3 * f + 1]], c = verts[tris[3 * f + 2]];
            faceNormal[f] = Vector3.Cross(b - a, c - a);
            for (int j = 0; j < 3; j++)
            {
                int vi = tris[3 * f + j];
                if (!facesAtPos.TryGetValue(verts[vi], out var l)) facesAtPos[verts[vi]] = l = new List<int>();
                if (!l.Contains(f)) l.Add(f);
                (facesOfVert[vi] ??= new List<int>()).Add(f);
            }
        }
        float cos = Mathf.Cos(angle * Mathf.Deg2Rad) - 1e-5f;
        var normals = new Vector3[verts.Length];
        for (int v = 0; v < verts.Length; v++)
        {
            if (facesOfVert[v] == null) continue;
            Vector3 sum = Vector3.zero;
            foreach (int g in facesAtPos[verts[v]])
            {
                Vector3 ng = faceNormal[g].normalized;
                foreach (int f in facesOfVert[v])
                    if (Vector3.Dot(faceNormal[f].normalized, ng) >= cos) { sum += faceNormal[g]; break; }
            }
            normals[v] = sum.normalized;
        }
        mesh.normals = normals;
    }
}
