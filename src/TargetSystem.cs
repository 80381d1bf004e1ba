/*
 * Watches a list of targets and removes the ones that have been destroyed. In sequential mode it
 * keeps the first remaining target active. When none are left it fires the linked trigger once.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetSystem : MonoBehaviour
{
    public List<GameObject> targets;
    public Triggered trigger;
    public bool sequential;
    bool completed;
    void Start()
    {

    }

    void Update()
    {
        if (!completed)
        {
            // Destroyed Unity objects compare equal to null, so broken targets drop out here.
            targets.RemoveAll(target => target == null);

            if (sequential)
            {
                if (targets.Count > 0)
                {
                    targets[0].SetActive(true);
                }
            }

            // With no trigger set, completed stays false and the list is checked every frame.
            if (trigger != null)
            {
                if (targets.Count == 0)
                {
                    trigger.Trigger();
                    completed = true;
                }
            }
        }
    }
}
