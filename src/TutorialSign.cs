/*
 * Shows a tutorial sign with video and input prompts while a Player is in its trigger and hides it
 * on exit. EnableRenders is the one switch for visibility, renderers, prompt objects and video,
 * and needs Start to have gathered the child sprites and prompts first. The first entry reports id
 * to FinishLine once.
 */
using UnityEngine;
using UnityEngine.Video;
using TMPro;
using Rewired;

public class TutorialSign : Triggered {

	public int id = -1;

	private bool visible;

	public Animator sign;
	private VideoPlayer video;
	public MeshRenderer render;
	private Animator UI;

	private TextMeshPro text;
	public string keyboardText;
	public string xboxText;
	public string playstationText;

	public InputPrompt[] prompts;

	private const string on = "on";

	private bool firstCollision;

	private SpriteRenderer[] sprites;
	private InputPrompt[] inputs;

	// Use this for initialization
	void Start () {
		UI = GetComponent<Animator>();
		video = GetComponentInChildren<VideoPlayer>();
		video.Pause();

		sprites = GetComponentsInChildren<SpriteRenderer>();
		inputs = GetComponentsInChildren<InputPrompt>();
		EnableRenders(false);
	}

	/// <summary>
	/// prompt must be a valid index into prompts; nothing plays while hidden.
	/// </summary>
	public void Blorp(int prompt)
	{
		if(visible)
			prompts[prompt].Particle();
	}
	
	// Update is called once per frame
	void Update () {
		// Restarts a stopped video while visible and fires Play each time; for id 420 each restart
		// schedules DeepFry two seconds later.
		if(!video.isPlaying && visible)
		{
			video.Play();
			UI.SetTrigger("Play");
			if(id == 420)
				Invoke("Bohan", 2f);
		}

		// Ties playback to timeScale, so a timeScale of 0 stops the video.
		video.playbackSpeed = Time.timeScale;
	}

	void Bohan()
	{
		CameraController.instance.DeepFry();
	}

	void UpdateText()
	{
		if(PromptManager.instance.GetCurrentType() == InputPrompt.ControllerType.Keyboard)
			text.text = keyboardText;
		else if(PromptManager.instance.GetCurrentType() == InputPrompt.ControllerType.Xbox)
			text.text = xboxText;
		else if(PromptManager.instance.GetCurrentType() == InputPrompt.ControllerType.Playstation)
			text.text = playstationText;
	}

	void EnableRenders(bool enable)
	{
		visible = enable;
		render.enabled = enable;
		sign.SetBool(on, visible);

		for(int i = 0; i < sprites.Length; i++)
			sprites[i].gameObject.SetActive(enable);

		for(int i = 0; i < inputs.Length; i++)
			inputs[i].gameObject.SetActive(enable);
			
		if(enable)
			video.Play();
		else
			video.Pause();
	}

	void OnTriggerStay2D(Collider2D coll)
	{
		// The visible check stops the On sound repeating every physics step.
		if(coll.GetComponent<Player>() != null && !visible)
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/Tv_On", MusicManager.instance.normalizeSoundPosition(sign.transform.position));

			if(!firstCollision)
			{
				firstCollision = true;
				FinishLine.instance.SectionComplete(id);
			}
			EnableRenders(true);

		}
	}

	void OnTriggerExit2D(Collider2D coll)
	{
		if(coll.GetComponent<Player>() != null)
		{
			// The Off sound needs the sign showing, but every exit hides it.
			if(visible)
				FMODUnity.RuntimeManager.PlayOneShot("event:/Tv_Off", MusicManager.instance.normalizeSoundPosition(sign.transform.position));
			EnableRenders(false);

		}
	}
}
