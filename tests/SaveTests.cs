using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 2: what one run saves (SaveLoad, SaveData, SettingsData) the next run reads back; a corrupt
    /// save makes Load answer false. Each test gets its own GAME_DATA folder.
    /// </summary>
    public class SaveTests : GameTest
    {

        [Fact]
        public void NoFileMakesANewSaveOnDisk()
        {
            Assert.True(SaveLoad.Load());
            Assert.True(SaveLoad.newSave);
            Assert.NotNull(SaveData.current);
            Assert.Equal(0, SaveData.current.GetCurrentLevel());
            Assert.True(File.Exists(Path.Combine(dataFolder, SaveLoad.fileName)));
            Assert.Equal(string.Empty, SaveData.GetString("username"));
            Assert.True(SaveData.mapStatuses[0, 0].enabled);
            Assert.True(SaveData.medleyStatuses[3, 10].enabled);
            Assert.Equal(11, SaveData.savedMods.Length);
            Assert.Empty(SaveData.targetBest);
        }

        [Fact]
        public void WhatSaveWritesAFreshLoadReadsBack()
        {
            Assert.True(SaveLoad.Load());
            int need = SaveData.current.GetExpFromCurrentLevelToNextLevel(0);
            SaveData.ChangeValue("exp", need + 30);
            SaveData.ChangeValue("kills", 2);
            SaveData.ChangeValue("kills", 3);
            SaveData.ChangeValue("playTime", 1.5f);
            SaveData.Set("enteredUsername", true);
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
        }

        [Fact]
        public void UnreadableFileMakesLoadFalse()
        {
            File.WriteAllText(Path.Combine(dataFolder, SaveLoad.fileName), "\u0001\u0002 not a save");
            Assert.False(SaveLoad.Load());
            Assert.Null(SaveData.current);

            // Cut short: the end line is missing.
            File.WriteAllText(Path.Combine(dataFolder, SaveLoad.fileName), "SAVE 1\nlevel 3\nexp 1");
            Assert.False(SaveLoad.Load());
            Assert.Null(SaveData.current);
        }

        [Fact]
        public void ExpPastTheLevelsNeedRaisesTheLevel()
        {
            Assert.True(SaveLoad.Load());
            SaveData save = SaveData.current;
            int need0 = save.GetExpFromCurrentLevelToNextLevel(0);
            SaveData.ChangeValue("exp", need0 - 1);
            Assert.Equal(0, save.GetCurrentLevel());
            Assert.Equal(need0 - 1, save.GetCurrentExp());

            SaveData.ChangeValue("exp", 1);
            Assert.Equal(1, save.GetCurrentLevel());
            Assert.Equal(0, save.GetCurrentExp());

            // Enough for two more levels and 10 over.
            int need1 = save.GetExpFromCurrentLevelToNextLevel(1);
            int need2 = save.GetExpFromCurrentLevelToNextLevel(2);
            Assert.True(need2 > need1);
            SaveData.ChangeValue("exp", need1 + need2 + 10);
            Assert.Equal(3, save.GetCurrentLevel());
            Assert.Equal(10, save.GetCurrentExp());
        }

        [Fact]
        public void SettingsStartWithSoundOnAndSystemLanguage()
        {
            Assert.Equal(100, SettingsData.GetInt("masterVolSetting"));
            Assert.Equal(100, SettingsData.GetInt("sfxVolSetting"));
            Assert.False(SettingsData.HasInt("languageSetting"));
            Assert.True(SettingsData.GetBool("shakeSetting"));
            Assert.Equal(0f, SettingsData.GetFloat("cameraZoomOffset"));

            SettingsData.Set("languageSetting", 4);
            Assert.True(SettingsData.HasInt("languageSetting"));
            Assert.Contains("int languageSetting 4", File.ReadAllText(Path.Combine(dataFolder, SettingsData.fileName)));
        }
    }
}
