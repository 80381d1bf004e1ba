/*
 * Wrap-around selector for the deathmatch limit: while the timer mutator is active it steps
 * GameManager's deathmatchTime between minTime and maxTime, otherwise deathmatchStocks between 1
 * and maxStocks. Left and Right only change the shared GameManager values, and UpdateDisplay, run
 * every frame, redraws the child text and font size from them.
 */
using UnityEngine;
using TMPro;

public class BlitzTimerSelectDisplay : MonoBehaviour
{
    [HideInInspector]
    public TextMeshProUGUI text;

    public int maxStocks;

    public int minTime;
    public int maxTime;
    public int timeInterval;

    public int timeFontSize;
    public int stockFontSize;

    private void Awake()
    {
        text = GetComponentInChildren<TextMeshProUGUI>();
    }

    void Start()
    {
        UpdateDisplay();
    }

    void Update()
    {
        UpdateDisplay();
    }

    public void Left()
    {
        if (ModManager.DeathmatchTimerActive())
        {
            // Wraps to the far end instead of clamping: with minTime 60, maxTime 300 and interval
            // 30, stepping left from 60 gives 30, which is below 60, so the value becomes 300.
            GameManager.instance.deathmatchTime -= timeInterval;
            if (GameManager.instance.deathmatchTime < minTime)
            {
                GameManager.instance.deathmatchTime = maxTime;
            }
        }
        else
        {
            GameManager.instance.deathmatchStocks--;
            if (GameManager.instance.deathmatchStocks < 1)
            {
                GameManager.instance.deathmatchStocks = maxStocks;
            }
        }
    }

    public void Right()
    {
        if (ModManager.DeathmatchTimerActive())
        {
            GameManager.instance.deathmatchTime += timeInterval;
            if (GameManager.instance.deathmatchTime > maxTime)
            {
                GameManager.instance.deathmatchTime = minTime;
            }
        }
        else
        {
            GameManager.instance.deathmatchStocks++;
            if (GameManager.instance.deathmatchStocks > maxStocks)
            {
                GameManager.instance.deathmatchStocks = 1;
            }
        }
    }

    public void UpdateDisplay()
    {
        if (ModManager.DeathmatchTimerActive())
        {
            // Splits the total into minutes and seconds, so 150 gives 2 and 30.
            int minutes = GameManager.instance.deathmatchTime / 60;
            int seconds = GameManager.instance.deathmatchTime % 60;
            text.text = TimeHelper.GetMonospacedTimeString(minutes, seconds);
            text.fontSize = timeFontSize;
        }
        else
        {
            text.text = GameManager.instance.deathmatchStocks.ToString();
            text.fontSize = stockFontSize;
        }

    }
}
