using UnityEngine;

/// <summary>
/// An arrow that is held to act (go back, kick). While IsBackingOut() holds, the hold builds up in
/// unscaled time, so it also works in the pause menu, and the animator's "backHeld" bool shows it.
/// When the hold has lasted holdTime, BackOut() runs once; letting go starts the hold again.
/// </summary>
public class BackArrow : MonoBehaviour
{
	public float holdTime = 1f;
	[HideInInspector]
	public float heldTime;

	protected Animator anim;
	bool backedOut;

	protected virtual void Awake()
	{
		anim = GetComponent<Animator>();
	}

	protected virtual void Update()
	{
		bool holding = IsBackingOut();
		if (!holding)
		{
			heldTime = 0f;
			backedOut = false;
		}
		else if (!backedOut)
		{
			heldTime += Time.unscaledDeltaTime;
			if (heldTime >= holdTime)
			{
				heldTime = 0f;
				backedOut = true;
				BackOut();
			}
		}

		if (anim)
		{
			anim.SetBool("backHeld", holding && !backedOut);
		}
	}

	public virtual bool IsBackingOut()
	{
		return false;
	}

	public virtual void BackOut()
	{
	}
}
