/*
 * Pulls a Rigidbody2D back toward a home position and rotation, with forces that grow with the
 * offset, like a spring. Without a curve, home is the starting local position. With a BezierCurve,
 * home travels along the curve, a coroutine refreshes it every 0.15 s, and FixedUpdate compares it
 * with the world position instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Stabilize : MonoBehaviour
{
    [Range(0f, 1f)]
    public float startPosOffset;
    public float speed = 6;
    public float angularSpeed = 5f;

    public float curveSpeed = .1f;

    Rigidbody2D rb;
    Vector3 initPos;
    Quaternion initRot;
    public BezierCurve curve;
    float startTime;

    // Start is called before the first frame update
    void Start()
    {
        initPos = transform.localPosition;
        startTime = Time.time;
        if (curve)
        {
            // The curve parameter wraps into the range [0,1) by subtracting its floor. For
            // example, an offset of 0.9 after 2 s at a curveSpeed of 0.1 gives 1.1, which wraps to
            // 0.1.
            initPos = curve.GetPointAt(startPosOffset + (Time.time - startTime) * curveSpeed - Mathf.Floor(startPosOffset + (Time.time - startTime) * curveSpeed));
            transform.position = initPos;
        }
        initRot = transform.localRotation;
        rb = GetComponent<Rigidbody2D>();

        if (curve)
        {
            StartCoroutine(UpdateInitPos());
        }
    }

    IEnumerator UpdateInitPos()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.15f);
            initPos = curve.GetPointAt(startPosOffset + (Time.time - startTime) * curveSpeed - Mathf.Floor(startPosOffset + (Time.time - startTime) * curveSpeed));
        }
    }

    void FixedUpdate()
    {
        if (curve)
        {
            rb.AddForce((initPos - transform.position) * speed); // position
        } else {
            rb.AddForce((initPos - transform.localPosition) * speed); // position
        }
        
        
        
        float anim;
        


        // The angle difference is folded into the range -180 to 180 so that the torque turns the
        // short way. For example, a target of 10 with a current angle of 350 gives -340, which
        // becomes 20.
        anim = initRot.eulerAngles.z - transform.localEulerAngles.z;

        if (anim > 180 || anim < -180)
        {
            if (anim > 0)
            {
                anim -= 360;
            }
            else
            {
                anim += 360;
            }
        }

        // Quaternion.Angle supplies the size of the torque, and the wrapped difference supplies
        // only its direction.
        rb.AddTorque(Quaternion.Angle(initRot, transform.localRotation) * Mathf.Sign(anim) * angularSpeed); // rotation
    }
    private void OnDrawGizmos()
    {
        // In play mode the gizmo shows the moving home point. In the editor it shows the starting
        // point on the curve.
        if (curve){
            Gizmos.color = Color.magenta;
            if (Application.isPlaying)
            {
                Gizmos.DrawSphere(initPos, 1f);
            }
            else
            {
                Gizmos.DrawSphere(curve.GetPointAt(startPosOffset), 1f);
            }
        }
        
    }
}
