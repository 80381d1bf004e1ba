/*
 * Reveals the drinks a player owes one at a time. SetDrinks tints the sip text and starts the
 * coroutine that feeds AddDrink. Each Cork event adds a sip and a tinted reason line, and from the
 * second sip on it also shows an "xN" multiplier and plays a different sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DrinkPrompt : MonoBehaviour
{
    public TextMeshProUGUI sip;
    public TextMeshProUGUI multiplier;

    public TextMeshProUGUI[] reasons;
    private Vector2 startScale;

    RectTransform rt;

    int drinks = 0;

    public void SetDrinks(int player, bool alive, List<DrinkEvent> drinkEvents)
    {
        // Adding a quarter of white brightens the character color, and each reason line gets the
        // same tint using its killer's color.
        sip.color = GameManager.instance.GetPlayer(player).character.color + Color.white / 4;
        StartCoroutine(SetDrinksCoroutine(alive, drinkEvents));
    }

    IEnumerator SetDrinksCoroutine(bool alive, List<DrinkEvent> drinkEvents)
    {
        for (int i = 0; i < drinkEvents.Count; i++)
        {
            // Reasons pair with events by index, so events past the last reason slot and non-Cork
            // events leave no visible line. Each Cork waits 0.25 scaled seconds before it shows.
            if (i < reasons.Length)
            {
                if (drinkEvents[i].drinkEventType == DrinkEvent.DrinkEventType.Cork)
                {
                    yield return new WaitForSeconds(0.25f);
                    AddDrink();
                    reasons[i].gameObject.SetActive(true);
                    reasons[i].color = GameManager.instance.GetPlayer(drinkEvents[i].killedByPlayer).character.color + Color.white / 4;
                }
            }
        }
    }

    void AddDrink(int x = 1)
    {
        drinks += x;

        if (!sip.gameObject.activeSelf)
        {
            sip.gameObject.SetActive(true);
        }

        if (drinks > 1)
        {
            if (!multiplier.gameObject.activeSelf)
            {
                multiplier.gameObject.SetActive(true);
            }

            multiplier.GetComponent<Animator>().Play("DrinkMultiplier");
            multiplier.text = "x" + drinks;

            FMODUnity.RuntimeManager.PlayOneShot("event:/Sip_Consecutive");
        } else {

            FMODUnity.RuntimeManager.PlayOneShot("event:/Sip_First");
        }
    }
}
