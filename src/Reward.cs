/*
 * Pairs a reward category with the sprite shown for it, marked serializable for Unity fields.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Reward {

    public enum RewardType {
        Map,
        Target,
        Zone,
        Santi,
        Mod,
        Chips,
    }
    public RewardType type;
    public Sprite rewardImage;
}
