/*
 * A menu tile for one map that shows its screenshot or a lock sprite and mirrors an on/off flag
 * into SaveData's map or medley status table. Initialize needs the Image cached in Awake; Activate
 * and SetEnabled change the flag, tilt the tile and write back, while Update eases the tilt and
 * tints disabled tiles.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapOption : MenuOption
{
	private Map map;

	private int mapIndex;

	public Color selectedColor;

	public Sprite lockSprite;

	public bool isEnabled;

	private bool medley;

	private Image image;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Initialize(Map map, int mapIndex, bool medley = false)
	{
		this.map = map;
		this.mapIndex = mapIndex;
		this.medley = medley;
		locked = map.IsLocked();
		if (!medley)
		{
			// Rows are zone minus one, so zones start at 1.
			isEnabled = SaveData.mapStatuses[(int)map.zone - 1, map.GetMapNumber()].enabled;
		}
		else
		{
			isEnabled = SaveData.medleyStatuses[(int)map.zone - 1, map.GetMapNumber()].enabled;
		}
		((Behaviour)image).enabled = true;
		if (locked)
		{
			image.sprite = lockSprite;
		}
		else
		{
			string path = CameraController.SceneNameToScreenshotPath(map.scenePath, true);
			image.sprite = (Sprite)Resources.Load(path, typeof(Sprite));
			// A missing screenshot resource falls back to the lock sprite.
			if ((Object)image.sprite == (Object)null)
			{
				image.sprite = lockSprite;
			}
		}
	}

	public bool mapEnabled
	{
		get
		{
			return isEnabled;
		}
	}

	public virtual void Update()
	{
		UpdateColor();
		// Unscaled time lets the 15-degree tilt from Click settle even while paused.
		base.transform.rotation = Quaternion.Lerp(base.transform.rotation, Quaternion.identity, 12f * Time.unscaledDeltaTime);
	}

	public void Toggle()
	{
		selected = !selected;
	}

	public void Click()
	{
		base.transform.eulerAngles = new Vector3(0f, 0f, 15f);
	}

	public void SetEnabled(bool yes)
	{
		// Tilts only on a real change, so repeated calls stay still.
		if (isEnabled != yes)
		{
			Click();
		}
		isEnabled = yes;
		selected = yes;
		int mapNumber = map.GetMapNumber();
		if (!medley)
		{
			SaveData.mapStatuses[(int)map.zone - 1, mapNumber].enabled = yes;
		}
		else
		{
			SaveData.medleyStatuses[(int)map.zone - 1, mapNumber].enabled = yes;
		}
	}

	public override void Activate()
	{
		// Locked maps ignore activation and keep their saved flag.
		if (!locked)
		{
			Click();
			int mapNumber = map.GetMapNumber();
			Toggle();
			isEnabled = !isEnabled;
			if (!medley)
			{
				SaveData.mapStatuses[(int)map.zone - 1, mapNumber].enabled = isEnabled;
			}
			else
			{
				SaveData.medleyStatuses[(int)map.zone - 1, mapNumber].enabled = isEnabled;
			}
		}
	}

	public virtual void TriggerMod()
	{
	}

	private void UpdateColor()
	{
		base.GetComponent<Image>().color = ((!isEnabled) ? selectedColor : Color.white);
	}
}
