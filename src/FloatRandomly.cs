using UnityEngine;

/// <summary>
/// Gives a single push in a random direction when the object spawns.
/// </summary>
public class FloatRandomly : MonoBehaviour
{

    public float minForce;
    public float maxForce;

    Rigidbody2D rb;
    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // Normalizing the direction makes the push size set only by the random range between
        // minForce and maxForce.
        Vector2 dir = Random.insideUnitCircle;
        dir.Normalize();
        dir *= Random.Range(minForce, maxForce);
        rb.AddForce(dir);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
