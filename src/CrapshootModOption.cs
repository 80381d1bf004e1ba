/*
 * Adds a chip counter to a mutator option. The main action adds a chip, and the alternate action
 * removes one but never goes below zero. Each plays the option's click, and the count is written
 * to chipText every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrapshootModOption : MutatorOption
{

    [HideInInspector]
    public int chips;

    public Text chipText;
    
    public override void Start()
    {

        defaultColor = GetComponent<Image>().color;

    }

    protected override void Update()
    {
        base.Update();

        chipText.text = chips.ToString();
    }

    public override void Activate()
    {

        AddChip();
        Click();

    }

    public override void ActivateAlt()
    {

        RemoveChip();
        Click();

    }

    public void AddChip()
    {

        chips++;

    }

    public void RemoveChip()
    {

        if (chips > 0)
        {

            chips--;

        }

    }

}
