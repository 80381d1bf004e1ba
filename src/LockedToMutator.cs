/*
 * Opens or collapses a group of mutator options according to whether activeMod is active. Start
 * snaps the vertical scale to the state at that moment; each frame Update then unlocks and shows
 * every child MutatorOption, or hides and locks them, and eases the y scale toward 1 or toward
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedToMutator : MonoBehaviour
{
    RectTransform rect;
    Image image;
    Color initColor;
    Color transparentColor;
    MutatorOption[] mutators;

    public ModManager.Mod activeMod;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        mutators = GetComponentsInChildren<MutatorOption>();
        if (ModManager.ModActive(activeMod))
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 0, 1);
        }
    }

    void Update()
    {
        if (ModManager.ModActive(activeMod))
        {
            for(int i = 0; i<mutators.Length;i++)
            {
                mutators[i].locked = false;
                mutators[i].hidden = false;
            }
            transform.localScale = new Vector3(1, Mathf.Lerp(transform.localScale.y, 1, Time.unscaledDeltaTime * 10), 1);

        }
        else
        {
            for (int i = 0; i < mutators.Length; i++)
            {
                mutators[i].hidden = true;
                mutators[i].locked = true;
            }
            // Aiming at -0.1 lets the eased value cross zero in finite time, and the clamp stops
            // it at 0.
            transform.localScale = new Vector3(1, Mathf.Clamp01(Mathf.Lerp(transform.localScale.y, -.1f, Time.unscaledDeltaTime * 10)), 1);
        }
    }
}
