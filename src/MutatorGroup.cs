/*
 * Groups mutator options under a name, and in Awake gives each non-null member a back-reference to
 * the group. An exclusive group keeps a choice in place: CorrectNoSelection enables the first
 * member when none is active, and Randomize enables one random eligible member and disables the
 * other eligible ones. A non-exclusive group lets each unlocked member randomize on its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class MutatorGroup : MonoBehaviour
{

    public MutatorOption[] mutators;
    public bool exclusive;

    public string groupName;

    void Awake()
    {

        foreach (MutatorOption opt in mutators)
        {

            if (opt != null)
            {

                opt.group = this;

            }

        }

    }

    public void CorrectNoSelection()
    {

        if (exclusive)
        {

            if (mutators != null)
            {

                if (mutators.Length > 0)
                {

                    foreach (MutatorOption opt in mutators)
                    {

                        // A member whose type is NONE counts as a valid choice by itself, so
                        // reaching one ends the check just as an active mod does.
                        if (opt.type != ModManager.Mod.NONE)
                        {

                            if (ModManager.ModActive(opt.type))
                            {

                                return;

                            }

                        }
                        else
                        {

                            return;

                        }

                    }
                    
                }
                

            }

        }

        // Reached when an exclusive, non-empty group has no active member.
        if (exclusive && mutators != null && mutators.Length > 0 && mutators[0])
        {

            mutators[0].Enable();

        }

    }

    public void Randomize()
    {

        if (exclusive)
        {

            List<MutatorOption> options = new List<MutatorOption>();
            
            for(int i = 0; i < mutators.Length; i++)
            {
                // Members that are of type NONE, locked or banned are left out of the draw and are
                // not touched.
                if (mutators[i].type != ModManager.Mod.NONE && !mutators[i].locked && !ModManager.Banned(mutators[i].type))
                    options.Add(mutators[i]);
            }

            // With no eligible members, the loop below does not run and nothing changes.
            int index = GameManager.instance.random.Next(options.Count);

            // Starts at the chosen one, so the group is never all off in between (RefreshAll would
            // then switch the first member back on beside the choice).
            for (int k = 0; k < options.Count; k++)
            {
                // For example, with 4 candidates and index 2, the visit order is 2, 3, 0, 1.
                int i = (index + k) % options.Count;

                if (i == index)
                {

                    options[i].Enable();

                }
                else
                {

                    options[i].Disable();

                }

            }

        }
        else
        {

            foreach (MutatorOption opt in mutators)
            {

                if (opt != null)
                {

                    if (!opt.locked)
                    {
                        
                        opt.Randomize();

                    }

                }

            }

        }

    }

}
