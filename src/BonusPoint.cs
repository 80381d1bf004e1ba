/*
 * Shows a point count of 1 to 3 as a sprite. It pops the scale and tints the colour when the value
 * rises or falls, then eases both back each frame.
 */
using UnityEngine.UI;
using UnityEngine;

public class BonusPoint : MonoBehaviour {
    Image img;
    public Color boopColor;
    public Color badBoopColor;
    [HideInInspector]
    public Color bkgColor;
    public float boopAmount;
    public float badBoopAmount;
    [HideInInspector]
    public int val;
    public Sprite[] imgs;

    void Awake()
    {
        img = GetComponent<Image>();
    }

    // Use this for initialization
    void Start()
    {
       
    }
	
	// Update is called once per frame
	void Update ()
    {
        // A factor of 12 × deltaTime at 60 fps closes about 20% of the remaining gap per frame.
        img.color = Color.Lerp(img.color, bkgColor, 12 * Time.deltaTime);
        img.transform.localScale = Vector2.Lerp(img.transform.localScale, Vector2.one, 12 * Time.deltaTime);

        // Values above 3 leave the sprite and visibility unchanged; imgs needs at least three
        // entries.
        if(val < 1)
        {
            img.enabled = false;
        }
        else if(val <= 3)
        {
            img.enabled = true;
            img.sprite = imgs[val - 1];
        }
    }

    public void ChangeVal(int amount)
    {
        // An equal amount changes nothing but val, so there is no pop.
        if(amount > val)
        {
            transform.localScale = new Vector2(boopAmount, boopAmount);
            img.color = boopColor;
        }
        else if(amount < val)
        {
            transform.localScale = new Vector2(badBoopAmount, badBoopAmount);
            img.color = badBoopColor;
        }
        val = amount;
    }

}
