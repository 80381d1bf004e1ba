/*
 * A mutator tile that shows and changes whether one ModManager mod is active, with its settings
 * taken from that mod's object at Start. Activate either toggles the mod, or, in an exclusive
 * group, enables it and disables the rest of the group. Enable and Disable write ModManager,
 * refresh the mutator menu and, for the online master, send the change to other clients by RPC.
 * Non-master clients follow ModManager each frame instead, and Click starts a tilt-and-grow pulse
 * that Update eases back.
 */
using UnityEngine;
using UnityEngine.UI;

public class MutatorOption : MenuOption {

	public ModManager.Mod type;
    /// <summary>
    /// Null when the option stands alone; Activate and Randomize treat grouped and ungrouped
    /// options differently.
    /// </summary>
    [HideInInspector]
    public MutatorGroup group;
    public Color selectedColor;
    [HideInInspector]
    public Color defaultColor;
    public int mutatorNameIndex;
    public int mutatorDescriptionIndex;
    public Material inverseMaterial;
    public int unlockedAtLevel;
    public Sprite lockImage;
    public float selectorSize = 1f;

    protected Image image;
    protected Image childImage;
    protected Text childText;
    protected ModObject modObject;

    /// <summary>
    /// Copied from the mod object; OnlineModeMenu.Randomize skips options that have it set.
    /// </summary>
    [HideInInspector]
    public bool doNotRandomize;

    /// <summary>
    /// Rest scale captured in Awake; Click and Update animate relative to it.
    /// </summary>
    protected Vector3 initScale;

    /// <summary>
    /// The first child, if any, is the icon or label that UpdateColor tints, and it holds either an
    /// Image or a Text.
    /// </summary>
    void Awake() {
        image = GetComponent<Image>();
        if (transform.childCount > 0) {
            childImage = transform.GetChild(0).GetComponent<Image>();
            childText = transform.GetChild(0).GetComponent<Text>();
        }
        initScale = transform.localScale;
    }

    public virtual void Start() {
        InitializeModObject();
        // InitializeModObject runs first, so unlockedAtLevel comes from the mod object. For
        // example, current level 3 with unlockedAtLevel 5 locks the tile.
        if (SaveData.current.GetCurrentLevel() < unlockedAtLevel) {
            locked = true;
        }
        selected = ModManager.ModActive(type);
        // Captures the Inspector color before UpdateColor first overwrites it in Update.
        defaultColor = image.color;
        if (locked) {
            // A locked tile must have a child Image, because the lock sprite is placed in it,
            // centred at 65x65.
            childImage.sprite = lockImage;
            childImage.GetComponent<RectTransform>().localPosition = Vector3.zero;
            childImage.GetComponent<RectTransform>().sizeDelta = new Vector2(65, 65);
            childImage.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// When the mod object is null, the Inspector values for name, description, unlock level and
    /// randomize exclusion are kept.
    /// </summary>
    protected virtual void InitializeModObject() {
        modObject = ModManager.instance.GetModObject(type);
        if(modObject!=null) {
            mutatorNameIndex = modObject.nameIndex;
            mutatorDescriptionIndex = modObject.descriptionIndex;
            unlockedAtLevel = modObject.unlockedAtLevel;
            doNotRandomize = modObject.excludeFromRandom;
        }
        else
            Debug.Log("Mod object is null!");
    }

    public string GetName() {
        return LocalizedText.GetTextLower(mutatorNameIndex);
    }

    /// <summary>
    /// Re-reads the selection from ModManager; click only adds the visual pulse, and only when the
    /// mod is active.
    /// </summary>
    public virtual void Refresh(bool click = false) {
        selected = ModManager.ModActive(type);
        if (selected) {
            if (click)
                Click();
        }
    }

    /// <summary>
    /// Replaces base.Update and uses unscaled time, so the easing keeps running while the game is
    /// paused.
    /// </summary>
    protected override void Update() {
        UpdateColor();
        UpdateSelectedOnline();

        //rotation
        Vector3 rot = transform.eulerAngles;
        // Eases the tilt toward upright at rate 12 per second, and snaps once z is within 0.05
        // degrees so the lerp stops.
        if (Mathf.Abs(rot.z) > 0.05f) {
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 12f * Time.unscaledDeltaTime);
        }
        else
            transform.rotation = Quaternion.identity;

        //scale
        if (Mathf.Abs(transform.localScale.x - initScale.x) > 0.05f) {
            // Only the x scale is checked, since Click scales all axes uniformly.
            transform.localScale = Vector3.Lerp(transform.localScale, initScale, 12f * Time.unscaledDeltaTime);
        }
        else
            transform.localScale = initScale;
    }

    public void Toggle() {
        if (selected) {
            Disable();
        }
        else {
            Enable();
        }
    }

    /// <summary>
    /// Starts the pulse with a 35-degree tilt and 1.3 times the rest scale; Update eases both back.
    /// </summary>
    public virtual void Click() {
        transform.eulerAngles = new Vector3(0, 0, 35);
        transform.localScale = initScale * 1.3f;
    }

    public virtual string GetMutatorName() {
        return LocalizedText.GetTextLower(mutatorNameIndex);
    }

    public virtual string GetMutatorDescription() {
        return LocalizedText.GetTextLower(mutatorDescriptionIndex);
    }


    /// <summary>
    /// Locked tiles keep their state but still pulse.
    /// </summary>
    public override void Activate() {
        if (!locked) {
            // In an exclusive group a press always turns this option on, so pressing the selected
            // option never leaves the group empty.
            if (Exclusive()) {
                Enable();
                if (selected)
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
                DisableOthers();
            } else {
                Toggle();
                if (selected) {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
                } else {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle OFF");
                }
            }
        }
        Click();
    }

    /// <summary>
    /// Each ungrouped, unlocked option whose type is not NONE turns on or off with even odds:
    /// Next(2) returns 0 or 1 from GameManager's shared random.
    /// </summary>
    public void Randomize() {
        if (!group && type != ModManager.Mod.NONE && !locked) {
            var result = GameManager.instance.random.Next(2);
            Debug.Log("Randomizing " + name + ". Random result: " + result);
            if (result == 1) {
                Enable();
            }
            else {
                Disable();
            }
        }
    }

    /// <summary>
    /// Only the online master broadcasts. It sends the mod as an int together with this option's
    /// selected flag.
    /// </summary>
    public virtual void TriggerMod() {
        if (NetworkManager.Online() && NetworkManager.IsMaster())
        NetworkManager.instance.photonView.RPC("SetMod", PhotonTargets.Others, new object[] {(int)type, selected });
    }

    /// <summary>
    /// Sets the flag before TriggerMod so the broadcast carries the new value, and ModManager is
    /// written before the menu refresh.
    /// </summary>
    public void Disable() {
        selected = false;
        ModManager.SetMutator(type, false);
        MutatorMenu.instance.RefreshAll();
        TriggerMod();
    }

    public void Enable() {
        selected = true;
        ModManager.SetMutator(type, true);
        MutatorMenu.instance.RefreshAll();
        TriggerMod();
        
    }

    /// <summary>
    /// On non-master clients the selection follows ModManager every frame, and each change pulses
    /// the tile. The master keeps the selection set by its own input.
    /// </summary>
    protected virtual void UpdateSelectedOnline() {
        if (!NetworkManager.IsMaster()) {
            if (CurrentlyActive()) {
                if (!selected) {
                    selected = true;
                    Click();
                }
            }
            else {
                if (selected) {
                    selected = false;
                    Click();
                }
            }
        }
    }

    protected virtual bool CurrentlyActive() {
        return ModManager.ModActive(type);
    }
    

    /// <summary>
    /// Selected tiles use selectedColor with a white child; unselected tiles use defaultColor with
    /// the child in selectedColor.
    /// </summary>
    protected virtual void UpdateColor() {
        image.color = !selected ? defaultColor : selectedColor;

        if (childImage) {
            childImage.color = !selected ? selectedColor : Color.white;
        }
        else if (childText) {
            childText.color = !selected ? selectedColor : Color.white;
        }
    }

    /// <summary>
    /// Needs group to be set; Activate only calls it after Exclusive() has confirmed this. Each
    /// Disable refreshes the menu and broadcasts on its own.
    /// </summary>
    void DisableOthers() {
        foreach (MutatorOption option in group.mutators) {
            if (option != this && option != null)
                option.Disable();
        }
    }

    bool Exclusive() {
        return group != null && group.exclusive;
    }
}
