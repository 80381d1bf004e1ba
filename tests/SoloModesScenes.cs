// The host's part for the single-player jobs: the start's builders (example/Scenes.cs) give the menu with the
// target menu and the experience panel, the target maps, the tanks and the tutorial course; this keeps the course's parts.
using System.Linq;
using UnityEngine;

namespace Game.Tests
{
    static class SoloScenes
    {
        public const int TargetMaps = Scenes.TargetMaps, TargetsPerMap = Scenes.TargetsPerMap;
        public static TutorialSign[] signs;
        public static FinishLine finish;

        /// <summary>The start's scenes, the tutorial's signs and finish line kept when it loads.</summary>
        public static void RegisterAll()
        {
            Scenes.RegisterAll();
            EngineHost.RegisterScene(Scenes.Tutorial, () =>
            {
                Scenes.BuildTutorial();
                signs = Object.FindObjectsOfType<TutorialSign>().OrderBy(s => s.id).ToArray();
                finish = Object.FindObjectOfType<FinishLine>();
            });
        }
    }
}
