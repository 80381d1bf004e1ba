/*
 * Drives FMOD Studio music and ambience for the game. It keeps at most one song event and one
 * ambience event alive, swaps them when a different event path is requested, and ramps their
 * master parameters in and out with coroutines. Each character's voice and magic layers are song
 * parameters held in arrays indexed by character ID; they are switched on as players join or win
 * and off when players die. Death and honk one-shots are placed by the character's screen
 * position. loadSong must run before loadMagic, which reads its parameters from the current song,
 * and fades share flags that other calls clear to cancel a running fade.
 */
using FMODUnity;
using FMOD.Studio;
using FMOD;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Chooses which fading flag a fade sets and checks, and which loop fadeOut stops at its end.
    /// </summary>
    public enum FadeOutType
    {
        voice,
        song,
        ambience,
        magic
    }

    private AudioSource source;
    public static MusicManager instance;

    public static float defaultVolume;
    public static float pauseVolume;

    /// <summary>
    /// Gates trackOn and trackOff, so with it false no voice layer changes and no death chirp
    /// plays.
    /// </summary>
    public bool voices;

    /// <summary>
    /// Set to true while a song fade-out runs. StopCurrentLoop sets it back to false, which makes
    /// the running fadeOut coroutine quit early, and loadSong reads it to stop a song that is still
    /// fading.
    /// </summary>
    public bool fadingSong;
    public bool fadingAmbience;
    bool fadingMagic = false;

    /// <summary>
    /// Checked only by the two Play overloads, so a song instance is still created and its
    /// parameters still set while music is disabled.
    /// </summary>
    public static bool disableMusic;
    /// <summary>
    /// When set, normalizeSoundPosition puts every one-shot at the camera's x and y and drops the
    /// left-right offset.
    /// </summary>
    public static bool disableSurround;

    /// <summary>
    /// Released and set to null whenever it is stopped, so a null check tells whether any ambience
    /// is held.
    /// </summary>
    public EventInstance ambienceLoop;
    public ParameterInstance ambienceMaster;
    public EventInstance songLoop;

    /// <summary>
    /// Looked up by path in Awake.
    /// </summary>
    public FMOD.Studio.Bus masterBus;
    public FMOD.Studio.Bus musicBus;
    public FMOD.Studio.Bus ambienceBus;
    public FMOD.Studio.Bus sfxBus;

    /// <summary>
    /// Target level for the ambience master when checkMagic fades the magic ambience in.
    /// </summary>
    public static float magicAmbienceVolume = 0.9f;

    ParameterInstance v1i;
    ParameterInstance v2i;
    ParameterInstance v3i;
    ParameterInstance v4i;
    ParameterInstance v5i;

    /// <summary>
    /// Indexed by characterID from 0 to 5. loadSong replaces the six empty slots, with slot 5
    /// holding the same parameter as slot 3.
    /// </summary>
    public ParameterInstance[] voiceModArray = new ParameterInstance[6];
    
    /// <summary>
    /// Whole seconds of Time.time when a non-medley song started; medley reloads use it to resume
    /// at the matching timeline point.
    /// </summary>
    int timeStarted;

    /// <summary>
    /// Filled in Awake with the five scale rows below, row 0 holding 6 notes through row 4 holding
    /// 10.
    /// </summary>
    string[][] targetScaleArray;
    /// <summary>
    /// Indexed by characterID, like honkPathArray.
    /// </summary>
    string[] deathChirpPathArray = { "event:/Death_Note_Nalani", "event:/Death_Note_Rohan", "event:/Death_Note_Momo", "event:/Death_Note_Wagner", "event:/Death_Note_Santi", "event:/Death_Note_Wagner" };
    string[] honkPathArray = { "event:/Honk_Nalani", "event:/Honk_Rohan", "event:/Honk_Momo", "event:/Honk_Wagner", "event:/Honk_Santi", "event:/Honk_Gold" };

    /// <summary>
    /// One flag per character for a running magic fade. Clearing a slot makes that character's
    /// fadeInMagic or fadeOutMagic stop at its next frame.
    /// </summary>
    bool[] magicFadingStateArray = { false, false, false, false, false, false};

    string[] sixTargetArray = {"event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note8"};
    string[] sevenTargetArray = {"event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note7", "event:/Target_Note8"};
    string[] eightTargetArray = {"event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note4", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note7", "event:/Target_Note8"};
    string[] nineTargetArray = {"event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note4", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note7_Flat", "event:/Target_Note7", "event:/Target_Note8"};
    string[] tenTargetArray = {"event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note4", "event:/Target_Note5_Flat", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note7_Flat", "event:/Target_Note7", "event:/Target_Note8"};

    ParameterInstance magicMod1;
    ParameterInstance magicMod2;
    ParameterInstance magicMod3;
    ParameterInstance magicMod4;
    ParameterInstance magicMod5;

    /// <summary>
    /// Null until loadMagic runs; trackOff checks it before touching it.
    /// </summary>
    public ParameterInstance[] magicModArray;

    EventInstance goldAmbienceEvent;
    ParameterInstance goldAmbienceParam;
    ParameterInstance goldAmbienceBaseParam;
    /// <summary>
    /// Scratch value written by the goldAmbiencePlaying getter.
    /// </summary>
    PLAYBACK_STATE goldPlayState;
    /// <summary>
    /// The song's master level, read in loadSong and faded by StopAll and by the slow medley
    /// fade-in.
    /// </summary>
    public ParameterInstance masteri;

    void Awake()
    {
        // A second copy destroys its own GameObject and returns before it can overwrite the
        // instance or the bus handles.
        if (DestroyIfCopy())
            return;
        instance = this;
        // Keeps the manager and its playing events across scene loads.
        DontDestroyOnLoad(gameObject);
        masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
        musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music Bus");
        ambienceBus = FMODUnity.RuntimeManager.GetBus("bus:/Ambience Bus");
        sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX Bus");
        // The row order must match the Mathf.Min(maxMapTargets - 5, 4) index used in
        // playTargetTone.
        targetScaleArray = new string[][] { sixTargetArray, sevenTargetArray, eightTargetArray, nineTargetArray, tenTargetArray };
    }

    public void trackOn(int fedID, bool roundWinner)
    {
        // A slot left empty by a song loaded without voices is skipped.
        if(voices && voiceModArray[fedID] != null)
        {
            if (roundWinner == true)
            {
                // A round winner's layer jumps straight to full, while other layers ramp up over
                // 0.75 seconds.
                voiceModArray[fedID].setValue(1);
            }
            else
            {
                StartCoroutine(fadeIn(voiceModArray[fedID]));
            }
        }
    }

    public void magicOn(int fedID)
    {

        StartCoroutine(fadeInMagic(fedID));
    }

    public void checkMagic()
    {
        // Runs only once loadMagic has read the magic parameters from a song and only while an
        // arena round is being played.
        if(songLoop != null && magicMod1 != null && GameManager.instance.PlayingInArena())
        {
            List<PlayerData> living = GameManager.instance.GetLivingPlayers();
            // With three or more survivors, every magic layer above zero fades out and the
            // ambience fades to silence but keeps playing (leaveOn), so a later call can fade it
            // back in.
            if(living.Count >= 3)
            {
                float p;
                foreach (PlayerData player in living)
                {
                    magicModArray[player.character.characterID].getValue(out p);
                    if(p > 0)
                    {
                        StartCoroutine(fadeOutMagic(player.character.characterID));
                    }
                }
                StartCoroutine(fadeOut(ambienceMaster, FadeOutType.ambience, true));
            }
            else
            {
                foreach (PlayerData player in living)
                {
                    magicOn(player.character.characterID);
                }
                // With two or fewer survivors, each survivor's magic layer ramps in and the
                // ambience rises to magicAmbienceVolume.
                StartCoroutine(fadeIn(ambienceMaster, magicAmbienceVolume));
            }
        }
    }

    public void characterHonk(int fedID, Vector3 fedPos)
    {
        // normalizeSoundPosition maps the world position into a stereo spread around the camera.
        RuntimeManager.PlayOneShot(honkPathArray[fedID], normalizeSoundPosition(fedPos));
    }

    public void trackOff(int fedID, Vector3 fedPos, bool deathChirp = true)
    {
        if (voices)
        {
            if(deathChirp == true)
            {
                RuntimeManager.PlayOneShot(deathChirpPathArray[fedID], normalizeSoundPosition(fedPos));
            }
            if(voiceModArray[fedID] != null)
                voiceModArray[fedID].setValue(0);
            if(magicModArray != null)
            {
                // Clearing the flag first stops any magic fade still running for this character,
                // so it cannot raise the layer again after it is zeroed.
                magicFadingStateArray[fedID] = false;
                magicModArray[fedID].setValue(0);
            }
        }
    }

    public void startGoldAmbience()
    {
        // loadAmbience keeps an ambience with the same path and replaces one with a different
        // path, so the parameters below are read from the gold-room event.
        loadAmbience("event:/Ambience_GoldRoom");
        ambienceLoop.getParameter("auxMod", out goldAmbienceParam);
        ambienceLoop.getParameter("baseMod", out goldAmbienceBaseParam);
        goldAmbienceBaseParam.setValue(1);
        // The aux layer is off for a golden-god player and on otherwise; the base layer is always
        // on.
        if (NetworkManager.isGoldenGod == true)
        {
            goldAmbienceParam.setValue(0f);
        }
        else
        {
            goldAmbienceParam.setValue(1);
        }
    }

    public bool goldAmbiencePlaying
    {
        get
        {
            if(ambienceLoop == null)
            {
                return false;
            }
            // Any state other than STOPPED, such as starting or stopping, counts as playing.
            ambienceLoop.getPlaybackState(out goldPlayState);
            if(goldPlayState == PLAYBACK_STATE.STOPPED)
            {
                return false;
            }
            return true;
        }
    }

    public void stopGoldAmbience()
    {
        StopCurrentLoop(ref ambienceLoop, FadeOutType.ambience);
    }


    public void loadSong(string eventString, bool useVoices = true, int loopPointer = 0, bool loopMedley = false)
    {
        // A song still fading out is cut at once. StopCurrentLoop nulls songLoop, so the new event
        // is created below instead of being compared by path.
        if (fadingSong)
        {
            StopCurrentLoop(ref songLoop, FadeOutType.song);
        }
        if (songLoop == null)
        {
            // A medley reload keeps the old start time, so playback resumes where the medley would
            // have been.
            if (!loopMedley)
            {
                timeStarted = (int)Time.time;
            }
            songLoop = RuntimeManager.CreateInstance(eventString);
            songLoop.getParameter("masterMod", out masteri);
            ParameterInstance loopPointerParam;
            songLoop.getParameter("loopPointer", out loopPointerParam);
            masteri.setValue(1f);
       
            if (useVoices)
            {
                songLoop.getParameter("v1mod", out v1i);
                songLoop.getParameter("v2mod", out v2i);
                songLoop.getParameter("v3mod", out v3i);
                songLoop.getParameter("v4mod", out v4i);
                songLoop.getParameter("v5mod", out v5i);
                // Characters 3 and 5 share the fourth voice parameter.
                voiceModArray = new ParameterInstance[] { v1i, v2i, v3i, v4i, v5i, v4i };

                foreach (ParameterInstance p in voiceModArray)
                {
                    p.setValue(0f);
                }

                // Every active player with a character gets its layer ramped in from zero.
                foreach (PlayerData player in GameManager.instance.activePlayers)
                {
                    if (player.character)
                        trackOn(player.character.characterID, false);
                }
            }
            // The loop-pointer parameter is set only for a fresh start with a non-zero pointer,
            // never for a medley reload.
            if (loopPointer != 0 && !loopMedley)
            {
                Debug.Log("setting loop pointer to 1");
                loopPointerParam.setValue(1f);
            }

            if (loopMedley)
            {
                // The cast applies to the elapsed seconds, which are then turned into milliseconds
                // and wrapped at two minutes. For example, 130.7 s elapsed gives 130, then 130000
                // % 120000, so playback starts at 10000 ms.
                instance.Play((int) (Time.time - timeStarted) * 1000 % 120000);
                // The medley fades its master in over two seconds after masteri was set to 1
                // above.
                StartCoroutine(fadeInSlow(masteri));
            }
            else
            {
                instance.Play();
            }
        
        }
        else
        {
            EventDescription description = null;
            songLoop.getDescription(out description);
            string path;
            description.getPath(out path);
            // A different path stops the current song and recurses, and the recursion finds
            // songLoop null and creates the new event. The recursive call always passes loopMedley
            // false.
            if (path != eventString)
            {
                StopCurrentLoop(ref songLoop, FadeOutType.song);
                loadSong(eventString, useVoices, loopPointer, false);
            }
            else
            {
                return;
            }
        }
    }

    public void loadAmbience(string eventString)
    {
        if (fadingAmbience)
        {
            StopCurrentLoop(ref ambienceLoop, FadeOutType.ambience);
        }
        if (ambienceLoop == null)
        {
            Debug.Log("Loop is null. Instantiating new loop: " + eventString);
            ambienceLoop = RuntimeManager.CreateInstance(eventString);
            ambienceLoop.getParameter("ambienceMaster", out ambienceMaster);
            Debug.Log("loop null: " + (ambienceLoop == null));
            // The fade starts before the event starts, and both begin in the same frame.
            StartCoroutine(fadeIn(ambienceMaster));
            ambienceLoop.start();
        }
        else
        {
            Debug.Log("Loop exists.");
            EventDescription description = null;
            ambienceLoop.getDescription(out description);
            string path;
            description.getPath(out path);
            if (path != eventString)
            {
                Debug.Log("Changing path...");
                StopCurrentLoop(ref ambienceLoop, FadeOutType.ambience);
                // After StopCurrentLoop nulls ambienceLoop, the recursive call takes the creation
                // branch.
                loadAmbience(eventString);
            }
            else
            {
                Debug.Log("Path is the same. Returning...");
                return;
            }
        }
    }

    public void loadMagic(string path)
    {
        if(songLoop != null)
        {
            songLoop.getParameter("v1magicMod", out magicMod1);
            songLoop.getParameter("v2magicMod", out magicMod2);
            songLoop.getParameter("v3magicMod", out magicMod3);
            songLoop.getParameter("v4magicMod", out magicMod4);
            songLoop.getParameter("v5magicMod", out magicMod5);
            // As with the voice parameters, characters 3 and 5 share the fourth magic parameter.
            magicModArray = new ParameterInstance[] { magicMod1, magicMod2, magicMod3, magicMod4, magicMod5, magicMod4 };
            // Magic ambience is loaded only if no ambience loop is held yet, so an existing
            // ambience is never replaced here.
            if (ambienceLoop == null)
            {
                loadAmbience(path);
            }
            foreach (ParameterInstance m in magicModArray)
            {
                m.setValue(0);
            }
            {
                List<PlayerData> living = GameManager.instance.GetLivingPlayers();
                // Exactly two living players bring in their magic layers and the ambience at full.
                // Any other count fades the ambience to silence but leaves it playing.
                if (living.Count == 2)
                {
                    Debug.Log("its2");
                    foreach (PlayerData player in living)
                    {
                        magicOn(player.character.characterID);
                    }
                    StartCoroutine(fadeIn(ambienceMaster));
                }
                else
                {
                    StartCoroutine(fadeOut(ambienceMaster, FadeOutType.ambience, true));
                }
            }

        }
    }

    public void StopCurrentLoop(ref EventInstance fedInstance, FadeOutType fedType)
    {
        Debug.Log("stopping current loop.");

        // The event is stopped with its authored fade-out and released, and the caller's field is
        // nulled through the ref so null checks elsewhere see it as gone.
        if (fedInstance != null)
        {
            fedInstance.stop(STOP_MODE.ALLOWFADEOUT);
            fedInstance.release();
            fedInstance = null;
        }

        // Clearing the flag cancels any fadeOut coroutine of the same type on its next frame.
        if (fedType == FadeOutType.song)
        {
            fadingSong = false;
        }
        else if (fedType == FadeOutType.ambience)
        {
            fadingAmbience = false;
        }
        else if (fedType == FadeOutType.magic)
        {
        }
    }

    public static void StopPlayerSounds()
    {
        foreach(PlayerData player in GameManager.instance.activePlayers)
        {
            if(player.player)
            {
                player.player.StopInputBasedSound();
            }
        }
    }

    public void Play()
    {
        if (!disableMusic)
        {
            songLoop.start();
        }
    }

    public void Play(int milliseconds)
    {
        if (!disableMusic)
        {
            // The timeline position is set before start, so playback begins at that point.
            songLoop.setTimelinePosition(milliseconds);
            songLoop.start();
        }
    }

    public void playTargetTone()
    {

        if (TargetManager.instance.tonePointer == 0)
        {
            // The count captured here fixes the scale row for the whole cycle, even if more
            // targets break before it wraps.
            TargetManager.instance.maxMapTargets = TargetManager.instance.targets;
        }

        // Picks the scale row by the target count captured at the start of a cycle, once its first
        // target has broken: a map of 6 targets captures 5 and uses row 0, 10 or more use row 4.
        // Fewer than 6 targets gives a negative row index.
        RuntimeManager.PlayOneShot(targetScaleArray[Mathf.Min(TargetManager.instance.maxMapTargets - 5, 4)][TargetManager.instance.tonePointer]);
        // The pointer wraps to 0 after the last note of the row, for example after 6 tones on row
        // 0, which makes the next tone capture the target count again.
        TargetManager.instance.tonePointer++;
        if (TargetManager.instance.tonePointer >= targetScaleArray[Mathf.Min(TargetManager.instance.maxMapTargets - 5, 4)].Length)
        {
            TargetManager.instance.tonePointer = 0;
        }
    }

    public Vector3 normalizeSoundPosition(Vector3 fedPos)
    {
        if (CameraController.GetCamera() == null)
        {
            // With no camera the sound is placed at a fixed point 30 units along z.
            return new Vector3(0, 0, 30);
        }

        Vector3 targetPos;
        if (disableSurround)
        {
            targetPos = new Vector3(CameraController.GetCamera().transform.position.x, CameraController.GetCamera().transform.position.y, 30);
        }
        else
        {
            // Viewport x runs from 0 to 1, so a source at the right screen edge is placed 12.5
            // units right of the camera and one at the centre sits on it. Depth is always the
            // camera's z plus 30.
            targetPos = new Vector3(CameraController.GetCamera().transform.position.x + (((CameraController.GetCamera().WorldToViewportPoint(fedPos).x - 0.5f) * 25f)), CameraController.GetCamera().transform.position.y, CameraController.GetCamera().transform.position.z + 30);
        }
        return targetPos;
    }

    public void StopAll()
    {
        // Each fade starts only if that loop exists and is not already fading, as checked in
        // startFadeOut.
        startFadeOut(masteri, FadeOutType.song, false);
        startFadeOut(ambienceMaster, FadeOutType.ambience, false);
    }

    public void startFadeOut(ParameterInstance fedParameter, FadeOutType fedType = FadeOutType.song, bool leaveOn = false)
    {
        // Magic and voice types start no fade here.
        if (fedType == FadeOutType.song && !fadingSong && songLoop != null)
        {
            StartCoroutine(fadeOut(fedParameter, fedType, leaveOn));
        }
        else if (fedType == FadeOutType.ambience && !fadingAmbience && ambienceLoop != null)
        {
            StartCoroutine(fadeOut(fedParameter, fedType, leaveOn));
        }
    }

    IEnumerator fadeIn(ParameterInstance fedTrack, float targetVol = 1f)
    {
        float start_time = Time.time;
        float start_duration = 0.75f;

        if (fedTrack != null)
        {
            fedTrack.getValue(out float val);

            while (Time.time <= start_time + start_duration)
            {
                // The level rises from its starting value by the elapsed fraction of targetVol.
                // For example, from 0 to 0.9 it is 0.45 after 0.375 s, and then it is set exactly
                // to targetVol.
                fedTrack.setValue(val + ((Time.time - start_time) / start_duration * targetVol));
                yield return null;
            }

            fedTrack.setValue(targetVol);
            fedTrack.getValue(out _);
        }
    }

    IEnumerator fadeInSlow(ParameterInstance fedTrack, float targetVol = 1f)
    {
        float start_time = Time.time;
        float start_duration = 2f;

        if (fedTrack != null)
        {
            fedTrack.getValue(out float val);

            while (Time.time <= start_time + start_duration)
            {
                fedTrack.setValue(val + ((Time.time - start_time) / start_duration * targetVol));
                yield return null;
            }

            fedTrack.setValue(targetVol);
            fedTrack.getValue(out _);
        }
    }

    IEnumerator fadeInMagic(int fedID)
    {
        float start_time = Time.time;
        float start_duration = .75f;

        // Marking the fade lets trackOff or fadeOutMagic cancel it by clearing or taking over this
        // flag.
        magicFadingStateArray[fedID] = true;
        magicModArray[fedID].getValue(out float val);

        while (Time.time <= start_time + start_duration)
        {
            // A cleared flag ends the ramp where it stands without setting the final value.
            if (magicFadingStateArray[fedID] == false)
                yield break;
            magicModArray[fedID].setValue(val + ((Time.time - start_time) / start_duration));
            yield return null;
        }
        magicModArray[fedID].setValue(1);
        magicFadingStateArray[fedID] = false;
    }

    IEnumerator fadeOut(ParameterInstance fedParameter, FadeOutType fedType, bool leaveOn)
    {
        if (fedType == FadeOutType.ambience)
        {
            fadingAmbience = true;
        }
        else if (fedType == FadeOutType.song)
        {
            fadingSong = true;
        }
        else if (fedType == FadeOutType.magic)
        {
            fadingMagic = true;
        }

        float start_time = Time.time;
        float start_duration = 0.75f;
        float val = 1.0f;
        // The ramp starts from the parameter's current level and falls one full unit over 0.75 s;
        // setValue(0) then pins it to zero.
        fedParameter.getValue(out val);
        while (Time.time <= start_time + start_duration)
        {
            // Only song and ambience fades can be cancelled this way; a magic-type fade always
            // runs to its end.
            if ((fedType == FadeOutType.ambience) && fadingAmbience == false)
            {
                yield break;
            }
            else if ((fedType == FadeOutType.song) && fadingSong == false)
            {
                yield break;
            }

            fedParameter.setValue(val - ((Time.time - start_time) / start_duration));
            yield return null;
        }

        fedParameter.setValue(0);
        // A song is always stopped and released at the end, and the leaveOn argument is not read
        // for it.
        if (fedType == FadeOutType.song)
        {
            if (songLoop != null)
            {
                songLoop.stop(STOP_MODE.IMMEDIATE);
                songLoop.release();
                songLoop = null;
                fadingSong = false;
            }
        }
        else if (fedType == FadeOutType.ambience)
        {
            if (ambienceLoop != null)
            {
                // With leaveOn the ambience keeps running at zero level, so a later fadeIn of
                // ambienceMaster brings it back without reloading.
                if (!leaveOn)
                {
                    ambienceLoop.stop(STOP_MODE.IMMEDIATE);
                    ambienceLoop.release();
                    ambienceLoop = null;
                }
                fadingAmbience = false;
            }
        }
    }

    IEnumerator fadeOutMagic(int fedID)
    {
        float start_time = Time.time;
        float start_duration = .75f;

        // Setting the flag lets this fade take over a running fadeInMagic for the same character,
        // which then sees the flag cleared when this one ends.
        magicFadingStateArray[fedID] = true;
        magicModArray[fedID].getValue(out float val);

        while (Time.time <= start_time + start_duration)
        {
            if (magicFadingStateArray[fedID] == false)
                yield break;
            magicModArray[fedID].setValue(val - ((Time.time - start_time) / start_duration));
            yield return null;
        }
        magicModArray[fedID].setValue(0);
        magicFadingStateArray[fedID] = false;
    }

    //Check to see if Music Manager already exists.
    private bool DestroyIfCopy()
    {
        // The first manager claims the instance, a different one destroys itself and reports true,
        // and the instance itself reports false.
        if (instance == null)
        {
            instance = this;
            return false;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return true;
        }

        return false;
    }
}
