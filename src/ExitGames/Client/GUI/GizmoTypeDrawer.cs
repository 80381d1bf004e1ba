/*
 * Sets the gizmo color and draws one shape at center, with size as the cube edge or the sphere
 * diameter; a type matching no case only sets the color.
 */
using UnityEngine;


namespace ExitGames.Client.GUI
{
    public class GizmoTypeDrawer
    {
        public static void Draw(Vector3 center, GizmoType type, Color color, float size)
        {
            Gizmos.color = color;
            switch (type)
            {
                case GizmoType.Cube:
                    Gizmos.DrawCube(center, Vector3.one * size);
                    break;
                case GizmoType.Sphere:
                    // Halving gives the radius, so a sphere fits inside a cube of the same size.
                    Gizmos.DrawSphere(center, size * 0.5f);
                    break;
                case GizmoType.WireCube:
                    Gizmos.DrawWireCube(center, Vector3.one * size);
                    break;
                case GizmoType.WireSphere:
                    Gizmos.DrawWireSphere(center, size * 0.5f);
                    break;
            }
        }
    }
}
