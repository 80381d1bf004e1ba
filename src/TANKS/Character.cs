/*
 * Asset holding a tank character's colours, sprites and prefabs. IsLocked decides the lock, and
 * GetPortrait, GetPalette and GetColor return the locked variant unless overrideLock is passed.
 */
using UnityEngine;

namespace TANKS
{
	[CreateAssetMenu]
	public class Character : ScriptableObject
	{
		// Named character IDs (characterID values) that code refers to.
		public enum ID { GOLDEN_PANDA = 5 }

		public Color color;
		/// <summary>
		/// HDR colour picker, allowing intensities above 1.
		/// </summary>
		[ColorUsage(true, true, 0f, 2f, 0.125f, 3f)]
		public Color treadColor;
		[ColorUsage(true, true, 0f, 2f, 0.125f, 3f)]
		public Color hdrColor;
		[ColorUsage(true, true, 0f, 2f, 0.125f, 3f)]
		public Color glowColor;
		public Palette camoPalette;

		public Palette lockedPalette;
		public Color lockedColor;

		public Color tankMainColor = Color.white;
		public Color tankSecondaryColor = Color.white;
		public Color stampColor = Color.white;

		public Color slideSparkColor = Color.white;

		public Texture camoTexture;

		public Vector3[] teamHueShift;

		public string characterName;

		public string botName;

		public GameObject tankPrefab;

		public GameObject viewPrefab;

		public GameObject scoreIcon;

		public Sprite portrait;
		public Sprite portraitSmall;
		public Sprite portraitSmallLose;
		public Sprite shadowPortrait;

		public int characterID;

		public Texture cloudRenderTexture;

		public Material gibMaterial;

		private bool locked;

		public int unlockedAtLevel;

		/// <summary>
		/// Locked when the private flag is set or the saved level is below unlockedAtLevel; with
		/// unlockedAtLevel 5 and level 3, GetPortrait returns shadowPortrait.
		/// </summary>
		public bool IsLocked()
		{
			return locked || SaveData.current.GetCurrentLevel() < unlockedAtLevel;
		}

		public Sprite GetPortrait(bool overrideLock = false)
		{
			if (IsLocked() && !overrideLock)
			{
				return shadowPortrait;
			}
			return portrait;
		}

		public Palette GetPalette(bool overrideLock = false)
		{
			if (IsLocked() && !overrideLock)
			{
				return lockedPalette;
			}
			return camoPalette;
		}

		public Color GetColor(bool overrideLock = false)
		{
			if (IsLocked() && !overrideLock)
			{
				return lockedColor;
			}
			return color;
		}
	}
}
