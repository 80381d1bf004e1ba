/*
 * Steps 2D projectile motion forward in fixed physics steps to predict where a shot travels and
 * where it first touches a collider. PredictProjectile and PredictProjectileWithCurvature return
 * one point per step until an overlap, capped by NumPositions. PredictProjectileAtTime runs to a
 * target time and returns the final position and velocity, and PredictProjectileWithLatency feeds
 * it a time derived from network ping. ExtrapolateShell records a full path for a ShellScript,
 * moving the shell object along it and restoring it afterward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PhysPredict
{
    public PhysPredict()
    {
    
    }

    public static Vector3[] PredictProjectile(Vector2 startPos, Vector2 startVel, float gravScale, float maxTime, LayerMask col, bool laser = false)
    {
        
        int numPositions = NumPositions(maxTime);
        Vector3[] positions = new Vector3[numPositions];
        
        Vector2 tempPos = startPos;
        Vector2 tempVel = startVel;
        Vector2 grav = Physics2D.gravity;

        // A laser ignores gravity, so it travels in a straight line at startVel.
        if (laser) {
            gravScale = 0;
        }
        
        for (int i = 0; i < numPositions; i++)
        {
            
            // Position moves with the old velocity before gravity changes it, one fixedDeltaTime
            // per step.
            tempPos = tempPos + tempVel * Time.fixedDeltaTime;
            tempVel = tempVel + grav * Time.fixedDeltaTime * gravScale;

            // Only the single point is tested against col, and the first point that lands inside a
            // collider is left out of the result.
            if (Physics2D.OverlapPoint(tempPos, col) == null)
            {
                positions[i] = tempPos;
            } else
            {
                // Keeps just the i points before the hit, so a hit on the first step returns an
                // empty array.
                Array.Resize(ref positions, i);
                break;
            }
        }

        return positions;
    }
    
    public static Vector3[] PredictProjectileWithCurvature(Vector2 startPos, Vector2 startVel, float gravScale, float maxTime, int curvature, ShellScript script, bool laser = false, bool shadow = false)
    {
        int numPositions = NumPositions(maxTime);
        Vector3[] positions = new Vector3[numPositions];
        
        Vector2 tempPos = startPos;
        Vector2 tempVel = startVel;
        Vector2 grav = Physics2D.gravity;
        // The shadow flag switches the collision layers from explodeLayer to shadowLayer.
        LayerMask layers = !shadow ? script.explodeLayer : script.shadowLayer;


        if (laser)
        {
            gravScale = 0;
        }

        // Curving needs a nonzero curvature, no laser and the CurveShells mod active; the sign of
        // curvature picks which side the shell bends toward.
        bool curve = curvature != 0 && !laser && ModManager.ModActive(ModManager.Mod.CurveShells);
        for (int i = 0; i < numPositions; i++)
        {
            

            
            if (curve)
            {
                Vector2 dir = Vector2.zero;
                // The velocity direction is rotated 90 degrees counterclockwise, giving a
                // direction sideways to the path.
                dir = Quaternion.Euler(0, 0, 90) * tempVel.normalized;
                // Strength follows curveCurve over elapsed time as a fraction of curveSeconds,
                // e.g. step 4 with fixedDeltaTime 0.02 and curveSeconds 0.5 evaluates at 0.2.
                float power =  script.curveCurve.Evaluate((i + 1) * Time.fixedDeltaTime / script.curveSeconds);
                // The sideways push is folded into grav, so it is also multiplied by gravScale at
                // the velocity update.
                grav = Physics2D.gravity + dir * curvature * script.curveStrength * power;
                
            }
            


            tempPos = tempPos + tempVel * Time.fixedDeltaTime;
            tempVel = tempVel + grav * Time.fixedDeltaTime * gravScale;

            // A capsule centred half a step ahead of the new position, as long as one step's
            // travel and 0.7 high, turned to the velocity's angle, covers the stretch the shell
            // moves through in the next step.
            if (Physics2D.OverlapCapsule(tempPos + tempVel * Time.fixedDeltaTime * 0.5f, new Vector2(tempVel.magnitude * Time.fixedDeltaTime, 0.7f), CapsuleDirection2D.Horizontal, Vector2.SignedAngle(Vector2.right, tempVel), layers) == null)
            {
                positions[i] = tempPos;
            }
            else
            {
                Array.Resize(ref positions, i);
                break;
            }
        }

        return positions;
    }

    public static Vector3[] PredictProjectileAtTime(Vector2 startPos, Vector2 startVel, float gravScale, float time, LayerMask mask)
    {
        
        Debug.Log(("target time to extrapolate: " + time));
        
        Vector2 tempPos = startPos;
        Vector2 tempVel = startVel;
        Vector2 grav = Physics2D.gravity;
        
        float tempTime = 0;
            
        // Steps until the accumulated time reaches time, so it can overshoot by up to one step; a
        // time at or below 0 returns the start values.
        while(tempTime < time)
        {
            tempTime += Time.fixedDeltaTime;
            
            tempPos = tempPos + tempVel * Time.fixedDeltaTime;
            tempVel = tempVel + grav * Time.fixedDeltaTime * gravScale;

            if (Physics2D.OverlapPoint(tempPos, mask) != null)
            {
                // The result packs position and velocity into a two-element Vector3 array with z =
                // 0.
                return new Vector3[] { tempPos, tempVel };
            }
        }
        
        return new Vector3[] { tempPos, tempVel };
    }

    /// <summary>
    /// Parallel lists with one entry per simulated step: position, velocity, and distance travelled
    /// so far.
    /// </summary>
    public struct shellPath
    {
        public List<Vector2> positions;
        public List<Vector2> velocities;
        public List<float> deltaPos;
    }

    public static shellPath ExtrapolateShell(Vector2 startPos, Vector2 startVel, ShellScript script, float time, float additionalTime)
    {
        List<Vector2> positions = new List<Vector2>();
        List<Vector2> velocities = new List<Vector2>();
        List<float> deltaPositions = new List<float>();
        
        
        Vector2 tempPos = startPos;
        Vector2 tempVel = startVel;
        Rigidbody2D rb = script.GetComponent<Rigidbody2D>();
        float grav = rb.gravityScale;
        Vector2 gravVector = Physics2D.gravity * rb.gravityScale;
        float tempTime = 0;
        Vector2 dir = Vector2.zero;
        float totalDelta = 0;
        
        float totalTime = time + additionalTime;
        while (tempTime < totalTime)
        {
            tempTime += Time.fixedDeltaTime;
            gravVector = Physics2D.gravity * grav;

            if (script.curvature != 0 && ModManager.ModActive(ModManager.Mod.CurveShells))
            {
                dir =  Quaternion.Euler(0, 0, 90) * tempVel.normalized;
                float p =  script.curveCurve.Evaluate((positions.Count + 1) * Time.fixedDeltaTime / script.curveSeconds);
                // The sideways force is divided by the Rigidbody2D mass to give an acceleration,
                // and curveCurve is indexed by the number of steps already recorded.
                gravVector = gravVector + dir * script.curvature * script.curveStrength * p / script.rb.mass;
            }
            
            // Velocity is updated before position here, so each step moves with the new velocity.
            tempVel = tempVel + gravVector * Time.fixedDeltaTime;
            // totalDelta sums path length, e.g. speed 10 over a 0.02 step adds 0.2.
            totalDelta += tempVel.magnitude * Time.fixedDeltaTime;
            tempPos = tempPos + tempVel * Time.fixedDeltaTime;

            // The shell object itself is moved and turned to each predicted point, so the
            // Rigidbody2D overlap query below is taken there.
            script.gameObject.transform.position = tempPos;
            script.CorrectAngle(tempVel);
            
            positions.Add(tempPos);
            velocities.Add(tempVel);
            deltaPositions.Add(totalDelta);

            Collider2D[] colliders = new Collider2D[20];
            int len = rb.OverlapCollider(new ContactFilter2D(), colliders);
            if (len > 0)
            {
                foreach (Collider2D coll in colliders)
                {
                    if (coll && coll.gameObject.tag != "Invisiboy")
                    {
                        Player p = coll.GetComponent<Player>();
                        if (p && p.photonView.ownerId != script.photonView.ownerId)
                        {
                            break;
                        }
                    }
                }
            }
        }
        
        // After the run the shell is put back at startPos and its angle reset from startVel.
        script.gameObject.transform.position = startPos;
        script.CorrectAngle(startVel);
        
        return new shellPath
        {
            positions = positions,
            velocities = velocities,
            deltaPos = deltaPositions
        };
    }

    public static Vector3[] PredictProjectileWithLatency(Vector2 startPos, Vector2 startVel, float gravScale, LayerMask mask, Collider2D coll, int clientID)
    {
        // When not online the start position and velocity come back unchanged.
        if (!NetworkManager.Online())
            return new Vector3[] { startPos, startVel };
        
        NetworkedClient client = NetworkedClient.GetClientByID(clientID);
        // GetPing is a round trip in milliseconds, so 0.0005 halves it and converts to seconds,
        // e.g. 100 ms gives 0.05.
        float playerPing = PhotonNetwork.GetPing() * 0.0005f;
        float otherPing = client.ping * 0.5f;
        float totalPing = playerPing + otherPing;
        Debug.Log("my ping :" + PhotonNetwork.GetPing() * 0.0005f + " their ping: " + client.ping * 0.5f + " total ping: " + totalPing);
        // The summed delays, scaled by 1.9, set how far ahead the shot is extrapolated.
        return PredictProjectileAtTime(startPos, startVel, gravScale, totalPing * 1.9f, mask);
    }



    
    public static int NumPositions(float maxTime)
    {
        // Rounds down, e.g. maxTime 2 with fixedDeltaTime 0.02 gives 100 steps.
        return Mathf.FloorToInt(maxTime / Time.fixedDeltaTime);
    }

}
