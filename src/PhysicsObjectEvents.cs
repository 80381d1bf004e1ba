/*
 * Empty virtual sound hooks; PhysicsObject's collision handler calls them, and subclasses override
 * the ones they need.
 */
using UnityEngine;

public class PhysicsObjectEvents : MonoBehaviour {

    public virtual void OnHitShell() {

    }

    public virtual void OnHitTank() {

    }

    public virtual void OnHitGround(float magnitude) {
    }

    public virtual void OnHitBalloon() {
    }

    public virtual void OnHitWreckingBall() {

    }

    public virtual void OnHitScreenIsland() {

    }
}
