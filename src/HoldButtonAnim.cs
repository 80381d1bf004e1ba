using UnityEngine;

public class HoldButtonAnim : MonoBehaviour
{
    Animator anim;
    public LobbyManager manager;
    public float holdTime = 1f;
    float heldTime;
    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Set every frame, so releasing the input or deactivating the lobby ends the animation.
        anim.SetBool("buttonHeld", UIControls.instance.ModsHeld() && manager.active);
        // The hold builds up in unscaled time; once it has lasted holdTime, Confirm runs.
        heldTime = buttonHeld() ? heldTime + Time.unscaledDeltaTime : 0f;
        if (heldTime >= holdTime)
        {
            heldTime = 0f;
            Confirm();
        }
    }

    virtual public bool buttonHeld() { return false; }
    virtual public void Confirm() { }
}
