/*
 * Blinks a UI Text by flipping its alpha between 0 and 1 every interval seconds, starting one
 * interval after Start, while red, green and blue stay unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blink : MonoBehaviour
{
    public float interval;
    public Text txt;

    void Start()
    {
        InvokeRepeating("Toggle", interval, interval);
    }

    void Update()
    {

    }

    void Toggle()
    {
        if (txt.color.a != 0)
        {
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 0);
        }
        else
        {
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 1);
        }
    }
}
