/*
 * Sizes this UI text by the match's scoreToWin. For language index 0, and when the roll is at most
 * 0.6, it fills the text with either a gameplay tip or a zone lore line; otherwise it hides itself
 * and its divider. The static tip and lore tables are shared by every instance and filled once, on
 * the first Start. SetText merges the general tips with the current zone's tips, then chooses
 * between that pool and the zone's lore in proportion to their sizes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Tooltip : MonoBehaviour
{
	/// <summary>
	/// General tips shown in every zone; SetText copies them into a new list each time, so the zone
	/// tips it appends never change this array.
	/// </summary>
	public static string[] defaulttips = new string[]{
		"Keep holding the fire button to charge a shot.",
		"Land tread-first on your foes to squash them.",
		"Shoot while sliding for a boost.",
		"When two bullets clash, the explosion is non-lethal--but it might send you flying!",
		"Every tank has the same handling properties. However, Wagner is OP!",

		"Quickly tap jump to do a short hop.",
		"Shoot and pivot at the same time to do a quick turn.",
		"Get airborne! The tank with the high ground holds the advantage.",
		"Jump while moving left or right to do a quick spin.",
		"Quickly move left or right while shooting midair to do a quick spin.",

		"Shoot midair to shatter bullets with your treads.",
		"Your tank can fire three shots before it needs to recharge.",
		"Quickly pivot while landing to do a quick turn.",
		"Quickly move while bouncing to do a quick spin.",
		"With enough speed, you can even slide on the ceiling!",

		"You’ll get stunned if you get too close to a clash.",
		"Ram an opponent at high speed to stun them.",
		"Air travel is much faster than driving on the ground.",
		"Some positions are stronger than others. Play the angles!",
		"Use your double jump to change directions in the air.",

		"Your own explosions can’t hurt you. Use them to blast off!",
		"Use slide to maintain your momentum upon landing.",
		"Your movement is always tank-relative. On the ceiling, left moves right!",
		"Spin left or right just before shooting midair to add some curve.",
		"Jump again right after landing to spring higher.",

		"Join the Honk Beep Squad!"
	};

	/// <summary>
	/// Flavour lines per zone, indexed by the level's zone value minus one and filled in
	/// InitializeArrays.
	/// </summary>
	public static string[][] lore = new string[4][];

	/// <summary>
	/// Zone-specific tips, indexed like lore and appended to defaulttips when a tip is picked.
	/// </summary>
	public static string[][] zonetips = new string[4][];

	private TMPro.TextMeshProUGUI text;

	public GameObject divider;

	/// <summary>
	/// Static, so the tables are built once per run no matter how many tooltips start.
	/// </summary>
	public static bool initialized = false;

	/// <summary>
	/// One width per scoreToWin from 3 to 9; values outside that range clamp to the first or last
	/// entry.
	/// </summary>
	int[] widths = new int[] { 760, 920, 1080, 1240, 1400, 1560, 1720 };

	int offset = -20;

	void Start(){
		if(!initialized) {InitializeArrays();}
		text = GetComponent<TextMeshProUGUI>();
		// Example: scoreToWin 5 gives index 2, so the width is 1080 - 20 = 1060; scoreToWin 2
		// clamps to index 0, and 12 clamps to index 6.
		int scoreToWinClamped = Mathf.Clamp(GameManager.instance.scoreToWin-3,0,widths.Length-1);
		GetComponent<RectTransform>().sizeDelta = new Vector2(widths[scoreToWinClamped]+offset, 79);
		// Other languages, and rolls above 0.6, hide both the tooltip and its divider instead of
		// showing text.
		if(LocalizedText.currentLanguageIndex == 0 && GameManager.instance.RandomFloat() <= 0.6f){
			SetText();
		}
		else{
			divider.SetActive(false);
			this.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fills lore and zonetips for zone indices 0 to 3; the flag is set first and is static, so
	/// later tooltips skip this.
	/// </summary>
	void InitializeArrays(){
		initialized = true;
		lore[0] = new string[] {
			"It’s been a long time since this place saw any action.",
			"It always feels like sunset here.",
			"Smells like rust.",
			"The windmills here used to power the whole valley.",
			"Somewhere in this valley, a deer is missing its antlers.",

			"Legend tells of a girl raised by feral tanks.",
			"Animals rule these woods again.",
			"The lights are still on in a few of these factories.",
			"The trees are growing higher now than they have for generations.",
			"Flowers growing in every color."
		};

		lore[1] = new string[] {
			"Do your dreams ever repeat?",
			"Only ghosts work here now.",
			"This place is a scavenger’s dream.",
			"Smells like ozone.",
			"When did you last hear static over the phone?",

			"You know that feeling like you’re being watched?",
			"The grass is full of broken shiny things.",
			"You can almost hear voices over the static.",
			"Underground tunnels connect most of the structures.",
			"You could land a tank on top of any of these buildings.",

			"Everything here was supposed to be efficient.",
			"It never stops raining."
		};

		lore[2]= new string[] {
			"People say there’s a monster lurking in the harbor.",
			"Smells like salt.",
			"Gold seams run beneath the permafrost.",
			"These days the cargo cranes just fish for loose containers.",
			"Every losing army has a last stand.",
			"Barricades aren’t much use against flying tanks.",
			"The beach remembers what the sea forgets.",
			"Salt used to be worth its weight in gold in some places."
		};

		lore[3] = new string[] {
			"The screens just keep getting bigger and bigger.",
			"Steam rises from every vent.",
			"Gravity is a loose law in this city.",
			"Pop Off with a Fizzler®!",
			"Pop Off with a Fizzler®! Now in lemon-lime!",

			"For some, the war was an opportunity.",
			"Some say tanks were never meant to fly.",
			"The traffic up here is awful.",
			"How many stories could you fall and still land on your feet?",
			"Someone’s selling illegal tank parts on the street.",

			"Smells like mangoes."
		};

		zonetips[0] = new string[] {
			"Try not to fall in the water. Tanks can fly, but they can’t swim!",
			"You can spin the windmill with your shots.",
			"There are lots of nice hills for skating in Rust Valley."
		};

		zonetips[1] = new string[] {
			"Wrecking balls can crush you--or your enemies!",
			"Don’t worry, weather balloons can’t squash you.",
			"Shoot the base of a wrecking ball’s chain to set it free!",
			"The Science Ball™ can melt even the strongest armor. Stay away!",
			"You can slide past conveyor belts."
		};

		zonetips[2] = new string[] {
			"Ice will always make you slip.",
			"Is the enemy hiding behind a snowbank? Blast it away!",
			"The mines here are ancient, but they still work! Watch your step!",
			"A bigger mine means a bigger blast."
		};

		zonetips[3] = new string[] {
			"You’ll lose your tank if you wander too far offscreen.",
			"Those screens are heavy--they can crush a tank!",
			"Time your jump to catch more air off a wire."
		};
	}

	void SetText(){
		// With no current playlist the text keeps whatever it already held, and the tooltip stays
		// visible.
		if(GameManager.currentPlaylist != null){

			List<string> tips = new List<string>(defaulttips);
			// Zone values 0 and 1 both map to index 0, and value 3 maps to index 2.
			int zone = Mathf.Max(0, (int)GameManager.currentPlaylist.GetCurrentLevel().zone-1 );
			tips.AddRange(zonetips[zone]);

			// Lore wins with odds lore/(tips+lore). Example for zone index 0: 26 general tips plus
			// 3 zone tips make 29, and there are 10 lore lines, so lore shows when the roll
			// exceeds 29/39, about 0.74.
			if(GameManager.instance.RandomFloat() > (float)tips.Count/(float)(tips.Count + lore[zone].Length)){
				text.text = lore[zone][GameManager.instance.random.Next(0,lore[zone].Length)];
				// Lore is bold italic with no prefix, while tips get a "TIP: " prefix and plain
				// bold.
				text.fontStyle = FontStyles.Bold | FontStyles.Italic;
			}
			else{
				text.text = "TIP: "+tips[GameManager.instance.random.Next(0,tips.Count)];
				text.fontStyle = FontStyles.Bold;	
			}
		}
	}
}
