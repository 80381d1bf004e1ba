using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A preset slot of the mutator menu; its sibling index is the save slot. Confirm loads the slot's
/// mods and game mode, the alternate action saves the current ones into it.
/// </summary>
public class SaveModifiersOption : MutatorOption
{
    /// <summary>
    /// The colour of the description panel while this slot is selected.
    /// </summary>
    public Color color = Color.white;

    [HideInInspector]
    public bool hasSave;

    protected int slot;

    public override void Start()
    {
        slot = transform.GetSiblingIndex();
        // A slot is no mod of its own, so randomizing the menu leaves it alone.
        doNotRandomize = true;
        defaultColor = GetComponent<Image>().color;
        hasSave = ModManager.instance.HasMods(slot);
    }

    /// <summary>
    /// Keeps hasSave current, shows a filled slot in selectedColor, and eases the click tilt and
    /// scale back in unscaled time.
    /// </summary>
    protected override void Update()
    {
        hasSave = ModManager.instance.HasMods(slot);
        image.color = hasSave ? selectedColor : defaultColor;

        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 12f * Time.unscaledDeltaTime);
        if (Mathf.Abs(transform.localScale.x - initScale.x) > 0.05f)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, initScale, 12f * Time.unscaledDeltaTime);
        }
        else
        {
            transform.localScale = initScale;
        }
    }

    /// <summary>
    /// An empty slot loads nothing.
    /// </summary>
    public override void Activate()
    {
        Click();
        hasSave = ModManager.instance.HasMods(slot);
        if (hasSave)
        {
            Debug.Log("Load modifiers from slot " + slot);
            ModManager.instance.LoadMods(slot);
        }
    }

    public override void ActivateAlt()
    {
        Debug.Log("Save modifiers to slot " + slot);
        ModManager.instance.SaveMods(slot);
        hasSave = true;
        Click();
    }
}
