/*
 * Binds a mutator option to one game mode. Its selected flag is recomputed each frame as whether
 * lastMode equals mode. Activating it runs the base action and then sets that mode, and Refresh
 * and TriggerMod are overridden with no body.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModeOption : MutatorOption
{

    public ModManager.GameMode mode;

    public override void Start()
    {

        defaultColor = GetComponent<Image>().color;

        selected = ModManager.lastMode == mode;

    }

    protected override void Update()
    {

        base.Update();

        selected = ModManager.lastMode == mode;

    }

    public override void Refresh(bool click = false)
    {

    }

    protected override bool CurrentlyActive()
    {

        return ModManager.lastMode == mode;

    }

    public override void Activate()
    {

        base.Activate();

        ModManager.SetGameMode(mode);

    }

    public override void TriggerMod()
    {

    }

    public void Disable()
    {

        selected = false;

    }

    public void Enable()
    {

        selected = true;

    }

}
