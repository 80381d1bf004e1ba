/*
 * A cell in the online mode grid that picks either a player mode or a map, storing the choice in
 * NetworkManager's static selection. Awake selects it when it matches the current choice. Activate
 * clears every option in its row and then selects itself, so each row holds one choice. An option
 * banned for parties locks while a party exists and hands its selection to the row's first option.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnlineModeOption : MenuOption {

    public NetworkManager.PlayerMode mode;
    public Map.Zone map;
    public Color selectedColor;
    [HideInInspector]
    public Color defaultColor;
    public int modeName;
    public int description;
    public Material inverseMaterial;
    Image image;
    Image childImage;
    Text childText;
    OnlineModeMenu menu;
    OptionRow row;
    /// <summary>
    /// Decides whether Enable writes preferredMap or selectedPlayerMode.
    /// </summary>
    public bool mapOption;
    public bool bannedForParties;
    
    void Awake() {
        image = GetComponent<Image>();
        menu = GetComponentInParent<OnlineModeMenu>();
        row = GetComponentInParent<OptionRow>();
        
        //initial select
        if (mapOption) {
            // Enable here writes back the value it just matched, so the shared choice stays the
            // same.
            if(map == NetworkManager.preferredMap)
                Enable();
            else
                Disable();
        }
        else if (mode == NetworkManager.selectedPlayerMode) {
            Enable();
        }else
            Disable();
        
        if (transform.childCount > 0) {
            childImage = transform.GetChild(0).GetComponent<Image>();
            childText = transform.GetChild(0).GetComponent<Text>();
        }
    }

    public virtual void Start() {
        defaultColor = image.color;
    }

    protected override void Update() {
        // Checked every frame. If a party forms while this option is selected, the row's first
        // option is enabled in its place; that option is cast to OnlineModeOption.
        if (bannedForParties && NetworkManager.instance.hasParty)
        {
            locked = true;
            if (selected)
            {
                Disable();
                ((OnlineModeOption)row.options[0]).Enable();
            }
        }
        else
            locked = false;

        if (lockObject)
        {
            lockObject.SetActive(locked);
        }

        UpdateColor();
        // Eases back from Click's 25-degree tilt with no snap step.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 12f * Time.unscaledDeltaTime);
    }

    public void Toggle() {
        selected = !selected;
    }

    public void Click() {
        transform.eulerAngles = new Vector3(0, 0, 25);
    }

    /// <summary>
    /// Locked options keep their selection but still tilt.
    /// </summary>
    public override void Activate() {
        if (!locked) {
            DisableAll();
            Enable();
        }
        Click();
    }

    public void Disable() {
        selected = false;
    }

    /// <summary>
    /// Disable only clears the flag; Enable also writes the shared NetworkManager choice.
    /// </summary>
    public void Enable() {
        selected = true;
        if (mapOption) {
            NetworkManager.preferredMap = map;
        }else
            NetworkManager.selectedPlayerMode = mode;
    }

    public void DisableAll() {
        // Finds the row two levels up the hierarchy rather than using the row cached in Awake. The
        // foreach casts each option to OnlineModeOption.
        OptionRow row = transform.parent.parent.GetComponent<OptionRow>();

        if (row) {
            foreach (OnlineModeOption option in row.options) {
                if (option)
                    option.Disable();
            }
        }
    }

    /// <summary>
    /// Selected cells use selectedColor with a white child; unselected cells use defaultColor with
    /// the child in selectedColor.
    /// </summary>
    void UpdateColor() {
        image.color = !selected ? defaultColor : selectedColor;

        if (childImage) {
            childImage.color = !selected ? selectedColor : Color.white;
        }
        else if (childText) {
            childText.color = !selected ? selectedColor : Color.white;
        }
    }

}
