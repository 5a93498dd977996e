using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYDENOR.UIStyle;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Main.SceneInitialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Runs alone: the start drives the engine's frame loop and the player's singletons.
    /// </summary>
    [CollectionDefinition(NAME, DisableParallelization = true)]
    public class StartCollection
    {
        public const string NAME = "Start";
    }

    /// <summary>
    /// The start as the engine runs it: InitializationMain from the first scene, through the frame
    /// loop, with the data files shipped in 001_SYDENOR (StreamingAssets and Resources).
    /// </summary>
    [Collection(StartCollection.NAME)]
    public class StartTests : IDisposable
    {
        private readonly string _folder;

        public StartTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));
            FrameLoop.Reset();
            ScenarioHarness.SetEngineFolders(_folder);

            // The transition overlay's prefab, wired as the editor would have it (prefabs are engine
            // assets, not in the repository): its scripts ask the root for a Canvas, the panel for a
            // RawImage, the spinner and the progress bar for their style.
            var transitionDisplay = ScenarioHarness.WirePrefab("UITransitionDisplay");
            transitionDisplay.AddComponent<Canvas>();
            transitionDisplay.transform.Find("_transitionPanel").gameObject.AddComponent<RawImage>();
            transitionDisplay.transform.Find("_spinner").gameObject.AddComponent<UIGraphicStyle>();
            transitionDisplay.transform.Find("_progressFill").gameObject.AddComponent<UIGraphicStyle>();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void InitializationMain_LoadsTheBlockLibraryAndOpensPlayerStartScene()
        {
            var loadedScenes = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loadedScenes.Add(scene.name);

            new GameObject("InitializationMain").AddComponent<InitializationMain>();
            bool reached = FrameLoop.RunUntil(() => loadedScenes.Contains("PlayerStartScene"), 2000);

            Assert.True(reached, "PlayerStartScene was not loaded");
            var libraryTypes = typeof(BlockInfoContainer).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(BlockInfoContainer).IsAssignableFrom(t))
                .Select(t => t.Name.Substring(0, t.Name.Length - nameof(BlockInfo).Length))
                .OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(libraryTypes, VTSEngine.Instance.BlocksInfoByType.Keys.OrderBy(n => n, StringComparer.Ordinal));
            Assert.NotNull(VTSEngine.Instance.ScenarioBlocksFactory);
            Assert.NotNull(VTSEngine.Instance.SceneBlocksFactory);
            Assert.Equal("PlayerStartScene", SceneManager.GetActiveScene().name);
        }
    }
}
