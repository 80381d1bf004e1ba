/*
 * Holds one zone's look as an asset created from Unity's Create menu. It runs no code of its own;
 * its public fields are data that other scripts read.
 */
using UnityEngine;

/// <summary>
/// A zone's look for TerrainManager: colours, tile fade, grass and foliage.
/// </summary>
[CreateAssetMenu]
public class TerrainObject : ScriptableObject
{
    public enum Playlist { RustValley, Dreamland, Tankorage, Tankyo }

    public Playlist playlist;

    public Color backgroundColor;
    public Color color;
    public Material grassParticle;

    [Header("Tiles")]
    public Gradient tilecolor;
    public float falloffConstant;
    /// <summary>
    /// On a new asset the multipliers start at 1, the constants at 0, and grass size at one on both
    /// axes.
    /// </summary>
    public float falloffMultiplier = 1;
    public float opacityMultiplier = 1;
    public float opacityConstant;
    public float opacityNoise;
    public bool scalePattern;

    [Header("Grass")]
    public GameObject grass;
    public Sprite[] grassSprites;
    public Vector2 grassSizeMultiplier = Vector2.one;
    public float grassRandomMultiplier;

    [Header("Foliage")]
    public GameObject[] foliage;
    public Color[] petalColors;
    public int dandelionRarity = 1;
    public float dandelionScale = 1;
    public float dandelionScaleRandomness;
    public bool dandelionScaleXYSeperate;
}
