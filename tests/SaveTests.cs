/*
 * Sets one value of each kind the save holds (counters, flags, strings, target records, map and
 * medley switches, a mod preset and two settings), writes them and checks a few lines of the raw
 * text file. It then clears memory and loads everything back, checking each value. Finally it cuts
 * the file's END line off and checks that a load of it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What one run saves (SaveLoad, SaveData, SettingsData) the next run reads back; a corrupt
    /// save makes Load answer false. Each test gets its own GAME_DATA folder.
    /// </summary>
    public class SaveTests : GameTest
    {

        [Fact]
        public void WhatSaveWritesAFreshLoadReadsBackButNotFromAFileCutShort()
        {
            // Load must succeed before anything is set, so SaveData.current exists for the level
            // arithmetic on the next line.
            Assert.True(SaveLoad.Load());
            int need = SaveData.current.GetExpFromCurrentLevelToNextLevel(0);
            // need + 30 experience at level 0 comes back as level 1 with 30 left: if level 0 needs
            // 250, then 280 is saved and reloads as level 1 and 30.
            SaveData.ChangeValue("exp", need + 30);
            // ChangeValue adds to the stored count, so 2 then 3 gives the 5 checked in the file
            // and after loading.
            SaveData.ChangeValue("kills", 2);
            SaveData.ChangeValue("kills", 3);
            SaveData.ChangeValue("playTime", 1.5f);
            SaveData.Set("enteredUsername", true);
            // A username holding a space and a '|' checks that the text format keeps a value with
            // separator characters whole.
            SaveData.Set("username", "Ann B|x");
            SaveData.targetBest.Add(new TargetBest(1234, "Target_3"));
            SaveData.mapStatuses[1, 4].enabled = false;
            SaveData.medleyStatuses[2, 0].enabled = false;
            SaveData.savedMods[3].savedModArray = new Dictionary<ModManager.Mod, bool> {
                { ModManager.Mod.BigTanks, true }, { ModManager.Mod.Grapple, false } };
            SaveData.savedMods[3].roundLength = 7;
            SaveData.savedMods[3].savedGameMode = ModManager.GameMode.Deathmatch;
            SettingsData.Set("musicVolSetting", 40);
            SettingsData.Set("grassSetting", false);
            SaveLoad.Save();

            // The raw file pins the line format: a "SAVE 1" header, typed "int" lines, one
            // "target" line per record, and "preset" lines holding index, mode, round length and
            // name=1/0 mod pairs.
            string text = File.ReadAllText(Path.Combine(dataFolder, SaveLoad.fileName));
            Assert.StartsWith("SAVE 1", text);
            Assert.Contains("int kills 5", text);
            Assert.Contains("target 1234 Target_3", text);
            Assert.Contains("preset 3 Deathmatch 7 BigTanks=1,Grapple=0", text);

            // The next run: nothing in memory, settings read from another folder meanwhile.
            SaveData.Reset();
            SaveData.current = null;
            string other = Directory.CreateDirectory(Path.Combine(dataFolder, "other")).FullName;
            Environment.SetEnvironmentVariable("GAME_DATA", other);
            // An empty folder reads 100, not the 40 just saved, so settings come from whatever
            // folder GAME_DATA names at the call. The variable is set back before Load so the save
            // is found.
            Assert.Equal(100, SettingsData.GetInt("musicVolSetting"));
            Environment.SetEnvironmentVariable("GAME_DATA", dataFolder);
            Directory.Delete(other, true);

            Assert.True(SaveLoad.Load());
            Assert.False(SaveLoad.newSave);
            Assert.Equal(1, SaveData.current.GetCurrentLevel());
            Assert.Equal(30, SaveData.current.GetCurrentExp());
            Assert.Equal(5, SaveData.GetInt("kills"));
            Assert.True(SaveData.GetBool("enteredUsername"));
            Assert.Equal("Ann B|x", SaveData.GetString("username"));
            TargetBest best = SaveData.targetBest.Find(o => o.map == "Target_3");
            Assert.NotNull(best);
            Assert.Equal(1234, best.clearTime);
            Assert.False(SaveData.mapStatuses[1, 4].enabled);
            // Map [1,5] staying on and preset 4 staying empty show that a change to one slot does
            // not spill into the next.
            Assert.True(SaveData.mapStatuses[1, 5].enabled);
            Assert.False(SaveData.medleyStatuses[2, 0].enabled);
            SavedMods preset = SaveData.savedMods[3];
            Assert.Equal(7, preset.roundLength);
            Assert.Equal(ModManager.GameMode.Deathmatch, preset.savedGameMode);
            Assert.Equal(2, preset.savedModArray.Count);
            Assert.True(preset.savedModArray[ModManager.Mod.BigTanks]);
            Assert.False(preset.savedModArray[ModManager.Mod.Grapple]);
            Assert.Empty(SaveData.savedMods[4].savedModArray);
            Assert.Equal(40, SettingsData.GetInt("musicVolSetting"));
            Assert.False(SettingsData.GetBool("grassSetting"));

            // Cut short (the end line is missing): Load answers false and keeps what it had.
            string path = Path.Combine(dataFolder, SaveLoad.fileName);
            // LastIndexOf("END") cuts at the final END line, dropping it and all after, so the
            // rest of the file is intact but has no end marker.
            File.WriteAllText(path, text.Substring(0, text.LastIndexOf("END")));
            Assert.False(SaveLoad.Load());
            Assert.Equal(5, SaveData.GetInt("kills"));
        }
    }
}
