using UnityEngine;

public class TitleScript : MonoBehaviour
{
    public float maxTilt;
    public float tiltSpeed;
    float initTilt;
    // Use this for initialization
    void Start()
    {
        initTilt = transform.eulerAngles.z;
    }

    // Update is called once per frame
    void Update()
    {
        // Swings between plus and minus tiltSpeed degrees about z on a cosine over Time.time;
        // maxTilt and initTilt are not used.
        transform.eulerAngles = Vector3.zero +  Vector3.forward * Mathf.Cos(Time.time) * tiltSpeed;
    }
}
