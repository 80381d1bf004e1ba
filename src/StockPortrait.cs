/*
 * Shows one player's remaining stocks and portrait by polling the assigned PlayerData every frame.
 * Nothing updates until SetData binds the data. When the player object is gone, it shows the
 * losing portrait and plays its animation once. The normal portrait comes back after 0.75 s if
 * stocks remain, or as soon as a player exists again.
 */
using UnityEngine;
using UnityEngine.UI;

public class StockPortrait : MonoBehaviour
{
    Text stockText;
    int stock;

    public Image portrait;

    public Image background;
    PlayerData data;

    bool deadImage;


    void Awake()
    {
        stockText = GetComponentInChildren<Text>();
        UpdateStock();
    }

    void Update()
    {
        UpdateStock();
    }

    void UpdateStock()
    {
        if (data)
        {
            // The text is rewritten only when the count changes. Because stock starts at 0, a
            // count of 0 never writes anything.
            if (data.stocks != stock)
            {
                stock = data.stocks;
                if (stock != 0)
                    stockText.text = stock.ToString();
                else
                    stockText.text = string.Empty;
            }
            // deadImage makes the animation and sprite swap run once per death rather than every
            // frame.
            if (data.player == null && !deadImage)
            {
                deadImage = true;
                GetComponent<Animation>().Play();
                portrait.sprite = data.character.portraitSmallLose;

                if (stock > 0)
                    Invoke("ResetPortrait", 0.75f);
            }
            else if (data.player != null)
            {
                deadImage = false;
                ResetPortrait();
            }
        }

    }

    public void SetData(PlayerData d)
    {
        data = d;
        portrait.sprite = d.character.portraitSmall;
        background.color = d.GetCaptain().character.GetPalette().midColor;
        // Keeps the captain's mid colour but sets its alpha to half.
        background.color = new Color(background.color.r, background.color.g, background.color.b, .5f);
        UpdateStock();
    }

    private void ResetPortrait()
    {
        portrait.sprite = data.character.portraitSmall;
    }
}
