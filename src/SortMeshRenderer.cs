/*
 * Sets sortingOrder to negated z, so z 3 draws above z 5.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortMeshRenderer : MonoBehaviour
{
    public MeshRenderer mr;
    

    void Start()
    {
        mr.sortingOrder = (int)(-transform.position.z);
        mr.sortingLayerName = "parallax2";
    }

}
