/*
 * Once Go is called, each frame pushes the body toward the "saveSpot" object found at start.
 */
using UnityEngine;

public class PartScript : MonoBehaviour
{
    private bool goTowardSave = false;
    private GameObject saveSpot;

    private Rigidbody2D rb;
    public float moveForce;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        saveSpot = GameObject.Find("saveSpot");
    }
    void Update()
    {
        if (goTowardSave)
        {
            var direction = saveSpot.transform.position - transform.position;
            // Normalising keeps the push at moveForce whatever the distance.
            var unitSpeed = direction / direction.magnitude;
            rb.AddForce(unitSpeed * moveForce);
        }
    }
    public void Go()
    {
        goTowardSave = true;
    }
}
