/*
 * When any collider first enters this trigger, sets and saves the tweakedMods flag, then removes
 * this component so it runs only once.
 */
using UnityEngine;

public class UIMenu : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D coll)
    {
        SaveData.Set("tweakedMods", true);
        SaveLoad.Save();
        Object.Destroy(this);
    }
}
