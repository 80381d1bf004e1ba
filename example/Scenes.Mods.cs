// The modifiers a player chooses in the mutator menu (beyond its modes, reload, crates, blitz and save rows in
// Scenes.cs) and the exclusive groups ModManager keeps one of (crate mods, random picks).
using System.Linq;
using UnityEngine;
using Mod = ModManager.Mod;

public static partial class Scenes
{
    /// <summary>The exclusive groups: one of each is on; the first is the default (enabledByDefault).</summary>
    public static readonly Mod[][] ModGroups =
    {
        new[] { Mod.NormalGrav, Mod.LowGrav, Mod.ZeroGrav },
        new[] { Mod.NoBounces, Mod.BouncyShells, Mod.BouncierShells },
        new[] { Mod.NormalReload, Mod.SlowReload, Mod.FastReload },
        new[] { Mod.BalanceShields, Mod.NoShields, Mod.AllShields },
        new[] { Mod.NormalJumps, Mod.InfiniteJumps },
        new[] { Mod.NormalTime, Mod.SlowTime, Mod.FastTime },
        new[] { Mod.NormalEngine, Mod.DeadEngine, Mod.FastTanks },
        new[] { Mod.NormalTanks, Mod.BigTanks, Mod.LittleTanks, Mod.SizeBalance },
        new[] { Mod.MediumCrates, Mod.LowCrates, Mod.HighCrates },
        new[] { Mod.DeathmatchStocks, Mod.DeathmatchTimer },
    };

    /// <summary>Mods that only a crate gives (the player's own, for a while) or that stand for none: no option,
    /// never drawn at random.</summary>
    public static readonly Mod[] CrateOnlyMods = { Mod.TestMod, Mod.ShieldPickup, Mod.Airstrike, Mod.POW, Mod.Jingus, Mod.PhantomShells, Mod.NONE };

    static ModGroup[] MakeModGroups()
    {
        foreach (ModObject o in modObjects)
        {
            o.enabledByDefault = ModGroups.Any(g => g[0] == o.type);
            o.excludeFromRandom = o.excludeFromChaos = CrateOnlyMods.Contains(o.type);
        }
        return ModGroups.Select(g => new ModGroup { mods = g.Select(m => modObjects.First(o => o.type == m)).ToArray() }).ToArray();
    }

    /// <summary>The rows between crates and blitz: gravity, shells, shields and shots, tanks, time and rules.</summary>
    static void MakeModRows(Transform t)
    {
        Toggles(t, "Gravity", Mod.NormalGrav, Mod.LowGrav, Mod.ZeroGrav, Mod.Australia);
        Toggles(t, "Shells", Mod.NoBounces, Mod.BouncyShells, Mod.BouncierShells, Mod.NoShells, Mod.SlowShells,
            Mod.BigShells, Mod.SpookyShells, Mod.Lobbers, Mod.HomingShells, Mod.StickyShells, Mod.CurveShells, Mod.FatClouds, Mod.DoubleShot);
        Toggles(t, "Shields", Mod.BalanceShields, Mod.NoShields, Mod.AllShields, Mod.ShotPredict, Mod.SplashDamage,
            Mod.FriendlyFire, Mod.Rubberbanding, Mod.Shatters, Mod.CoughShot);
        Toggles(t, "Tanks", Mod.NormalTanks, Mod.BigTanks, Mod.LittleTanks, Mod.SizeBalance, Mod.NormalEngine,
            Mod.DeadEngine, Mod.FastTanks, Mod.NormalJumps, Mod.InfiniteJumps, Mod.SlideBoost, Mod.AlwaysSlipping, Mod.Grapple, Mod.Invisible, Mod.Snipers);
        MutatorOption[] rules = Toggles(t, "Rules", Mod.NormalTime, Mod.SlowTime, Mod.FastTime, Mod.BombTimer, Mod.Suicides,
            Mod.SuicidePenalty, Mod.DeathTargets, Mod.Drinking, Mod.Chaos);
        // a suicide costs a point in headhunter (ModManager.PenaltiesEnabled; one mode is all a LockedToMode holds)
        LockedTo<LockedToMode>(rules.First(o => o.type == Mod.SuicidePenalty)).activeMode = ModManager.GameMode.Headhunter;
    }

    /// <summary>A row of a toggle for each mod, grouped as ModGroups says.</summary>
    static MutatorOption[] Toggles(Transform t, string row, params Mod[] mods)
    {
        return Groups(t, Row(t, row, mods.Select(m => Mutator<MutatorOption>(t, m.ToString(), m)).ToArray()));
    }

    /// <summary>Each exclusive group (ModGroups) whose mods all stand among the options becomes a MutatorGroup.</summary>
    static MutatorOption[] Groups(Transform t, MutatorOption[] options)
    {
        foreach (Mod[] g in ModGroups.Where(g => g.All(m => options.Any(o => o.type == m))))
            Group(t, g.Select(m => options.First(o => o.type == m)).ToArray());
        return options;
    }

    /// <summary>Side-by-side options of a row put, in their place, under a LockedToMutator or LockedToMode that shows
    /// and unlocks them only while their mod or mode is on (its Image colours the menu's description, as a row's does).</summary>
    static T LockedTo<T>(params MutatorOption[] options) where T : Component
    {
        Transform row = options[0].transform.parent;
        T locked = Make<T>(typeof(T).Name, row);
        Add<UnityEngine.UI.Image>(locked.gameObject);
        locked.transform.SetSiblingIndex(options[0].transform.GetSiblingIndex());
        foreach (MutatorOption o in options) o.transform.SetParent(locked.transform, false);
        return locked;
    }
}
