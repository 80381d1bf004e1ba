using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests that run the game: a fresh engine world, a fresh GAME_DATA folder and no save
    /// loaded, as at a new start of the game.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataFolder;

        protected GameTest()
        {
            EngineHost.Reset();
            dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("GAME_DATA", dataFolder);
            SaveData.current = null;
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            SaveData.current = null;
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        }

        /// <summary>Runs n engine frames of dt seconds.</summary>
        protected static void Frames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++) EngineHost.RunFrame(dt);
        }
    }
}
