using UnityEngine;

public class HoldButtonAnim : MonoBehaviour
{
    Animator anim;
    public LobbyManager manager;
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
    }

    virtual public bool buttonHeld() { return false; }
    virtual public void Confirm() { }
}
