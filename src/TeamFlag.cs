/*
 * Tints the flag mesh toward its team's colour each frame, using a property block and unscaled
 * time.
 */
using UnityEngine;

public class TeamFlag : MonoBehaviour
{
    MeshRenderer flag;
    public int team;
    public MaterialPropertyBlock mpb;
    const string tint = "_Color";

    void Start()
    {
        flag = GetComponent<MeshRenderer>();
        mpb = new MaterialPropertyBlock();
    }

    void Update()
    {
        // Color.Lerp clamps t, so when a frame takes 0.05 s or more (t of 1 or above) the flag
        // snaps to the team colour.
        mpb.SetColor(tint, Color.Lerp(mpb.GetVector(tint), GameManager.instance.teams.GetColor(team), Time.unscaledDeltaTime * 20));
        flag.SetPropertyBlock(mpb);
    }
}
