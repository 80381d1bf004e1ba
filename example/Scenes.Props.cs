// The host's part of the engine: the props of the playlists' map (beside those in Scenes.Match.cs), each once, up
// and off to the sides of the arena, inside its walls: a pool of water, a windmill, a crusher, a gravity zone, a
// trapdoor and a floating platform.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The props of a playlist map (BuildMatchMap).</summary>
    static void BuildProps()
    {
        // a pool on the ground at the left end: a tank entering slows, splashes, floats and counts its time in it
        var water = Obj("Water");
        water.tag = GroundDetector.waterDetectTag;
        water.layer = LayerMask.NameToLayer("Water");
        water.transform.position = new Vector3(-27.5f, 1.5f, 0f);
        var pool = Add<BoxCollider2D>(water);
        pool.isTrigger = true;
        pool.size = new Vector2(5f, 3f);
        Add<WaterScript>(water);

        // a windmill's blade high on the left: a shot, a blast or a ram spins it and makes it theirs for a while;
        // a tank stands on it (not on a layer the respawns stand on)
        BoxCollider2D blade = Ground("Windmill", new Vector2(-20f, 17f), new Vector2(10f, 1f));
        blade.gameObject.layer = LayerMask.NameToLayer("KinematicCrate");
        Add<Rigidbody2D>(blade.gameObject).constraints = RigidbodyConstraints2D.FreezePosition;
        Add<PhotonView>(blade.gameObject);
        Add<RotatingBlock>(blade.gameObject).ownershipTime = 3f;
        Add<Windmill>(blade.gameObject);

        // a crusher up at the right end: a tank in it dies, the kill the last bumper's
        var crusher = Make<Crusher>("Crusher");
        crusher.transform.position = new Vector3(27f, 21f, 0f);
        var jaws = Add<BoxCollider2D>(crusher.gameObject);
        jaws.isTrigger = true;
        jaws.size = new Vector2(4f, 2f);

        // a trapdoor up in the middle: its floor drops a while after a tank stands in its trigger, and comes back
        BoxCollider2D floor = Ground("Trapdoor", new Vector2(0f, 14f), new Vector2(4f, 0.5f));
        floor.gameObject.layer = LayerMask.NameToLayer("TerrainNoTexture");
        var sensor = floor.gameObject.AddComponent<BoxCollider2D>();
        sensor.isTrigger = true;
        sensor.offset = new Vector2(0f, 0.75f);
        sensor.size = new Vector2(4f, 1.5f);
        var trapdoor = Add<Trapdoor>(floor.gameObject);
        trapdoor.timeToDrop = 0.5f;
        trapdoor.timeToReset = 3f;

        // a floating platform over the right end: pushed, it springs back to where it rests
        BoxCollider2D platform = Ground("Platform", new Vector2(26f, 14f), new Vector2(6f, 0.5f));
        platform.gameObject.layer = LayerMask.NameToLayer("TerrainNoTexture");
        Add<Rigidbody2D>(platform.gameObject).gravityScale = 0f;
        Add<Stabilize>(platform.gameObject);

        // a zone on the ground on the right that turns a sliding tank's gravity upwards
        var gravity = Make<GravityChanger>("GravityZone");
        gravity.transform.position = new Vector3(12f, 2f, 0f);
        gravity.direction = Vector2.up;
        var zone = Add<BoxCollider2D>(gravity.gameObject);
        zone.isTrigger = true;
        zone.size = new Vector2(4f, 4f);
    }
}
