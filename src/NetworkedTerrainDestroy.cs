/*
 * Blasts a circle out of the scene once the object starts, then destroys the object 0.2 seconds
 * later. When online, the blast size and owning player come from the network instantiation data.
 * Every collider inside the radius is hit. Explodable objects are triggered as a direct hit for
 * that player. Destructible terrain is cut using the outline for the chosen size, and background
 * foliage is shaken.
 */
using System;
using UnityEngine;

public class NetworkedTerrainDestroy : Photon.MonoBehaviour
{
    [HideInInspector]
    public int size;
    public PolygonCollider2D[] colliders;
    public LayerMask destructibleLayers;
    public int playerNum = 0;

    void Start()
    {
        if (photonView && NetworkManager.Online() && photonView.instantiationData.Length > 0)
        {
            size = (int)photonView.instantiationData[0];
            playerNum = (int)photonView.instantiationData[1];
        }

        // Any exception is logged and the object is destroyed at once, so a failed blast does not
        // linger.
        try { Explode(); }
        catch(Exception e)
        {
            Debug.LogError("LASER EXPLOSION FAILED!\n" + e);
            Destroy(gameObject);
        }
    }

    void Explode()
    {
        // Size 0 gives 2.5, size 1 gives 3.5 and size 2 gives 7; any other size keeps 2.5, but
        // colliders[size] must still exist.
        float radius = 2.5f;
        if (size == 1)
            radius = 3.5f;
        if (size == 2)
            radius = 7f;

        PolygonCollider2D thisCollider = colliders[size];
        ContactFilter2D contactFilter = new ContactFilter2D();

        contactFilter.layerMask = destructibleLayers;

        // A zero-distance cast works as an overlap test, and the extra 0.2 also catches colliders
        // just past the edge.
        RaycastHit2D[] hit = Physics2D.CircleCastAll(transform.position, radius + 0.2f, Vector2.zero, 0f);

        if (hit.Length > 0)
        {
            foreach (var i in hit)
            {
                if (i.collider.GetComponent(typeof(IExplodable)) != null)
                {
                    (i.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionScript.ExplosionType.DirectHit, playerNum);
                }

                if (i.collider != null)
                {
                    DestructibleColliderToMesh destructible = i.collider.GetComponent<DestructibleColliderToMesh>();
                    if (destructible)
                    {
                        destructible.Destruct(transform.position, radius, thisCollider.points, GetInstanceID());
                    }
                    else if (i.collider.gameObject.tag == "Background")
                    {
                        // The last argument is true only when the background object's origin lies
                        // within the radius.
                        i.collider.gameObject.GetComponent<FoliageWaver>().ExplodeGrass(transform.position, radius, 0f, Vector2.Distance(transform.position, i.collider.transform.position) < radius);
                    }
                }
            }
        }

        Destroy(this.gameObject, 0.2f);
    }
}
