/*
 * Colours a player's treads. In Start it tints the renderer's second material with the character
 * colour darkened by 0.1 per channel and takes the slide colour from the character's tread colour.
 * Each Update the wheel sprites show their starting colour while the player is sticky and the
 * slide colour otherwise.
 */
using UnityEngine;
public class TreadScript : MonoBehaviour
{
    public Player playerScript;
    private Color targetColor;
    public Color defaultColor, slideColor;
    public float changeRate;
    private Renderer r;
    private Material mat;
    private MaterialPropertyBlock mpb;
    public SpriteRenderer[] wheels;
    private const string color = "_Color";
	// Use this for initialization
	void Start () {
        r = GetComponent<Renderer>();
        // The starting colour comes from the first wheel, so the array needs at least one entry.
        targetColor = wheels[0].color;
        r.materials[1].SetColor(color, GetComponentInParent<Player>().data.character.color - new Color(.1f, .1f, .1f));
        slideColor = GetComponentInParent<Player>().data.character.treadColor;
        r.SetPropertyBlock(mpb);
    }
	
	// Update is called once per frame
	void Update () {
        if (playerScript.IsSticky())
        {
            for (int i = 0; i < wheels.Length; ++i)
                wheels[i].color = targetColor;
            
        }
        else
        {
            for (int i = 0; i < wheels.Length; ++i)
                wheels[i].color = slideColor;
        }
        r.SetPropertyBlock(mpb);
    }
}
