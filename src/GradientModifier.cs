/*
 * Sets up a renderer at load and on every inspector change. It picks a sorting layer and order
 * from the object's z position. For sprite renderers it also pushes the sprite texture, the two
 * colors, gradient strength and offset, fog and the HSV offset into a MaterialPropertyBlock, which
 * SetStrength and SetHsv later update one value at a time.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GradientModifier : MonoBehaviour {
    public Color color1 = Color.red; // Outside color
    public Color color2 = Color.white; // Inside Color

    public float offset = 0.5f;
    [Range(0, 5)]
    public float strength = 0f;
    public MaterialPropertyBlock mpb;
    Renderer sr;
    public Vector3 HSV = Vector3.zero;
    public bool isFoggy = false;
    public bool isHSVOffset = false;
    public bool doNotSort = false;
    public static string backgroundLayer = "parallax2";
    public static string foregroundLayer = "Frg";
    const string mainTex = "_MainTex";
    const string col = "_Color";
    const string col2 = "_Color2";
    const string effectAmount = "_EffectAmount";
    const string effectOffset = "_EffectOffset";
    const string fogPower = "_FogPower";
    const string hSVOffset = "_HSVOffset";


    public void Awake() {
        sr = GetComponent < Renderer > ();

        if(!doNotSort) {
            sr.sortingLayerName = backgroundLayer;
            // The order is the negated integer part of z. A z of 3 gives order -3 on the
            // background layer, while a z of -2 gives 2 and a z of 0.5 gives 0, and both of those
            // move to the foreground layer.
            sr.sortingOrder = -(int)transform.position.z;
            if(sr.sortingOrder >= 0) {
                sr.sortingLayerName = foregroundLayer;
            }
        }
        if(sr is SpriteRenderer) {
            mpb = new MaterialPropertyBlock();

            Sprite sprite = ((SpriteRenderer)sr).sprite;
            mpb.SetTexture(mainTex, sprite.texture);
            mpb.SetColor(col, color1);
            mpb.SetColor(col2, color2);
            mpb.SetFloat(effectAmount, strength);
            mpb.SetFloat(effectOffset, offset);
            if(isFoggy) {
                // Fog grows with depth and is clamped to the 0 to 1 range, so a z of 30 gives 0.5
                // and a z of 60 or more gives 1.
                mpb.SetFloat(fogPower, Mathf.Clamp01(transform.position.z / 60f));
            } else {
                mpb.SetFloat(fogPower, 0);
            }
            mpb.SetVector(hSVOffset, HSV);
            sr.SetPropertyBlock(mpb);
        }
    }
    public void SetStrength(float str) {
        strength = str;
        // Before Awake has run, sr is null and the type test fails, so only the field is updated.
        if(sr is SpriteRenderer) {
            mpb.SetFloat(effectAmount, strength);
            sr.SetPropertyBlock(mpb);
        }
    }

    public void SetHsv(Vector3 HSV) {
        // Applies only the value passed in and leaves the HSV field as it was; nothing happens
        // unless isHSVOffset is set.
        if(sr is SpriteRenderer && isHSVOffset) {
            mpb.SetVector(hSVOffset, HSV);
            sr.SetPropertyBlock(mpb);
        }
    }

    void OnValidate() {
        Awake();
    }

    public static Texture2D textureFromSprite(Sprite sprite) {
        return sprite.texture;
    }
}
