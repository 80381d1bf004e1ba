/*
 * Times a tutorial run. Update adds up elapsed time, and SectionComplete records each section's
 * duration once. Touching the finish closes the last section, sends the timings to analytics and
 * returns to the title after endDelay. Being destroyed before that reports the run as unfinished.
 */
using System.Collections.Generic;
using UnityEngine;

public class FinishLine : MonoBehaviour {

    public CameraController cam;

    public float endDelay;
    public float time;
	public static FinishLine instance;

	public float[] sectionTime;
	private bool ended;
	private int section;

	void Awake()
	{
		instance = this;
		// Seven slots, matching the seven section keys sent in ReturnToLobby.
		sectionTime = new float[7];
	}

	public void SectionComplete(int x)
	{
		if (x == 420)
		{
			Debug.Log("Ayy");
			GameManager.AnalyticsEvent("TutorialDeprecated");
		}

		// Out-of-range indices record nothing but still update section.
		if (x >= 0 && x < sectionTime.Length)
		{
			// Zero means not yet recorded, so repeat calls keep the first value.
			if (sectionTime[x] == 0 )
			{
				if (x == 0)
				{
					sectionTime[x] = time;
				}
				else
				{
					// Duration is total time minus all earlier durations: at time 25 with 10 and 8
					// before, it gets 7; a skipped section's time folds into this one.
					float temp = 0;
					for(int i = 0; i < x; i++)
					{
						temp += sectionTime[i];
					}
					sectionTime[x] = time - temp;
				}


			}
		}
		section = x;
	}

	// Update is called once per frame
	void Update () {

        time += Time.deltaTime;
		
	}

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (!ended && coll.gameObject.GetComponentInParent<Player>() != null)
        {
            // The ended flag and the disabled collider stop repeat finishes, and the flag also
            // keeps OnDestroy from sending the unfinished event.
            ended = true;
            cam.noTracking = true;

			SectionComplete(6);
            AchievementManager.instance.TriggerAchievement("Artillery Rocket Scientist");

            // Invoke finds the method by its string name, so renaming ReturnToLobby breaks this
            // call.
            Invoke("ReturnToLobby", endDelay);

            GetComponent<Collider2D>().enabled = false;
        }
    }

	private void OnDestroy()
	{
		if (!ended)
		{
			GameManager.AnalyticsEvent("TutorialUnfinished", 
				new Dictionary<string, object>() 
				{
					{"tutorialTime", time },
					{"endedAtSection", string.Empty + section}
				}
			);
		}
	}

	void ReturnToLobby()
	{
		GameManager.AnalyticsEvent("TutorialCompleteNew",
			new Dictionary<string, object>()
			{
				{"tutorialTime", time },
				{"MoveComplete", sectionTime[0] },
				{"ShootComplete", sectionTime[1] },
				{"JumpComplete", sectionTime[2] },
				{"DoubleJumpComplete", sectionTime[3] },
				{"FlipComplete", sectionTime[4] },
				{"SlideComplete", sectionTime[5] },
				{"FinishComplete", sectionTime[6] },

			}
		);

		for(int i = 0; i < sectionTime.Length; i++)
		{
			Debug.Log(i + " " + sectionTime[i]);
		}

        GameManager.instance.ClearPlayers();
        ModManager.PreviousMode();
        GameManager.instance.ReturnToTitle();
    }
}
