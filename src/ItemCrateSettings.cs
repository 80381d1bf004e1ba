using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class ItemCrateSettings : ScriptableObject {

    // Determines the probability of bad crates... 1 means all crates are bad
    [Range(0,1)]
    public float badCrateChance;

    public List<ModObject> crateMods;

}
