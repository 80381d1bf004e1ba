/*
 * Animates one countdown label. On Start it eases from the start scale and color toward the mid
 * values, holds for delay real seconds, then eases toward the end values and destroys itself once
 * the color reaches endColor. Easing uses unscaled time, so it keeps running while the game is
 * paused, and target mode raises both rates by half.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CountdownTextScript : MonoBehaviour
{
    public Vector3 startScale;
    public Vector3 midScale;
    public Vector3 endScale;

    public float scaleLerp;
    public float colorLerp;

    public Color startColor;
    public Color midColor;
    public Color endColor;

    [HideInInspector]
    public Color targetColor;
    [HideInInspector]
    public Vector3 targetScale;

    public float delay;

    TextMeshProUGUI txt;
    public string textString;

    // Use this for initialization
    void Start()
    {
        transform.localScale = startScale;
        txt = GetComponent<TextMeshProUGUI>();
        txt.color = startColor;

        StartCoroutine("Fade");

        // The rates are first read in Update, so this 1.5x boost (for example 4 to 6) applies from
        // the first frame even though the coroutine has already started.
        if (GameManager.IsTargetMode())
        {
            scaleLerp *= 1.5f;
            colorLerp *= 1.5f;
        }
    }


    // Update is called once per frame
    void Update()
    {
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, scaleLerp * Time.unscaledDeltaTime);
        txt.color = Color.Lerp(txt.color, targetColor, colorLerp * Time.unscaledDeltaTime);

        if (txt.color == endColor)
        {
            StopAllCoroutines();
            Destroy(gameObject);
        }
    }

    void FixedUpdate()
    {
        txt.text = GameManager.instance.paused ? string.Empty : textString;
    }

    public void FadeOut()
    {
        targetColor = endColor;
        targetScale = endScale;
    }

    public IEnumerator Fade()
    {
        targetScale = midScale;
        targetColor = midColor;

        yield return new WaitForSecondsRealtime(delay);

        FadeOut();
    }
}
