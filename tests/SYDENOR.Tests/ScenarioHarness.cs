using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PLM;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Plays a small project through the player, as the application does: initialises what
    /// InitializationMain would (paths, engine, block library and factories, player), writes a
    /// project folder whose scenario graph the test builds with the model, loads and plays it
    /// through VTSPlayer, gives ScenarioScene the objects ScenarioMain expects (a scene is an
    /// engine asset, not written) and runs frames until the scenario has ended.
    /// Tests using it share the frame loop: put them in [Collection("Start")].
    /// </summary>
    public sealed class ScenarioHarness : IDisposable
    {
        /// <summary>
        /// A temporary folder for this harness: persistent data and the project folder.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// The project folder written by Write and loaded by Play.
        /// </summary>
        public string ProjectFolder { get; }

        /// <summary>
        /// The ScenarioMain of the last scenario played; still readable once its scene is gone.
        /// </summary>
        public ScenarioMain Main { get; private set; }

        /// <summary>
        /// True once the scenario has ended and the player has left ScenarioScene, its transition over.
        /// </summary>
        public bool Ended => _leftScenario && TransitionManager.Instance.Status != ETransitionStatus.Loading;

        private bool _leftScenario;

        /// <summary>
        /// The scene switches ScenarioMain has finished (its AfterSwitchLevel event) in the last play.
        /// </summary>
        public int SceneSwitches { get; private set; }

        public ScenarioHarness()
        {
            FrameLoop.Reset();
            Folder = Path.Combine(Path.GetTempPath(), "ScenarioTests_" + Guid.NewGuid().ToString("N"));
            ProjectFolder = Path.Combine(Folder, "Project");
            Directory.CreateDirectory(ProjectFolder);

            SetEngineFolders(Folder);
            SceneManager.sceneLoaded += OnSceneLoaded;
            Initialize();
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            FrameLoop.PaceToRealTime = false;
            FrameLoop.Reset();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The engine's part of InitializationMain's coroutine: paths, languages, engine assets,
        /// the engine with its block library, the player, the block factories, the application texts.
        /// </summary>
        private void Initialize()
        {
            // The encryption credentials are this installation's own (its Cryptography_Credentials prefab),
            // read again by Cryptography whenever it was first used.
            PersistentSingleton<Cryptography_Credentials>.CreateFromPrefab();
            typeof(Cryptography).TypeInitializer.Invoke(null, null);
            Utils.ForceCultureToUS();
            VTSPaths.Init();
            VTSPaths.VtsDirectory = Path.Combine(Folder, "VTS_DATA");
            VTSLanguages.Init();
            PersistentSingleton<EngineAssets>.CreateFromPrefab();
            PersistentSingleton<TransitionManager>.CreateIfDoNotExist();
            VTSInfos.App = EVTSApp.DedicatedPlayer;
            Run(VTSEngine.Instance.Init());
            VTSPlayerMulti.Instance.Init();
            VTSEngine.Instance.CreateBlockFactories(null);
            PersistentSingleton<TransitionManager>.Instance.ShowBlack();
            PlayerPrefs.SetString("VTS_LOCALIZATION", "EN");
            PersistentSingleton<AssetManager>.Instance.LoadApplicationData();
        }

        /// <summary>
        /// A new project in the project folder with one group holding one scenario that auto-launches.
        /// The scenario's graph is emptied for the test to fill (Graph.AddBlock, Graph.AddLink).
        /// </summary>
        public Scenario NewScenario(out Project project)
        {
            project = new Project(ProjectFolder);
            VTSEngine.Instance.Project = project;
            project.Create(null);
            project.CreateSubBinds();
            project.AutoLaunch.Value = true;
            var group = project.CreateProjectElement<ScenarioGroup>();
            project.ScenarioGroups.Add(group);
            var scenario = project.CreateNewScenario();
            group.Scenarios.Add(scenario);
            scenario.Graph.Links.Clear();
            scenario.Graph.Blocks.Clear();
            return scenario;
        }

        /// <summary>
        /// A Scene block added to the graph, its scene set in the project's own scenery: a 2D
        /// scenery with no media (the catalog's sceneries are not loaded here).
        /// </summary>
        public SceneBlock AddScene(Graph graph)
        {
            var project = graph.Project;
            if (project.Sceneries.Count == 0)
            {
                project.Sceneries.Add(DataObject.Create<ProjectScenery>());
            }
            var scene = graph.AddBlock<SceneBlock>(Vector2.zero);
            scene.Scene.SceneryID.Value = project.Sceneries[0].ID.Value;
            return scene;
        }

        /// <summary>
        /// Writes the project's ProjectOptions.data (and ProjectInfo.data if given) as plain JSON.
        /// </summary>
        public void Write(Project project, ProjectInfo info = null)
        {
            File.WriteAllText(Path.Combine(ProjectFolder, "ProjectOptions.data"), project.Serialize());
            if (info != null)
            {
                File.WriteAllText(Path.Combine(ProjectFolder, "ProjectInfo.data"), info.Serialize());
            }
            VTSEngine.Instance.Project = null;
        }

        /// <summary>
        /// Loads the project folder through VTSPlayer and plays it until the scenario has ended
        /// (or the frame budget is spent).
        /// </summary>
        public void Play(int maxFrames = 3000)
        {
            Launch();
            RunUntil(() => Ended, maxFrames);
        }

        /// <summary>
        /// Loads the project folder through VTSPlayer and starts the player; frames are left to the caller.
        /// </summary>
        public void Launch()
        {
            _leftScenario = false;
            Main = null;
            SceneSwitches = 0;
            Run(VTSPlayer.Instance.LoadProject(ProjectFolder));
            VTSPlayer.Instance.StartPlayer();
        }

        /// <summary>
        /// Answers the dialog shown (Yes/OK or No), as its user does with its buttons.
        /// </summary>
        public void Answer(bool yes)
        {
            var dialog = UnityEngine.Object.FindObjectOfType<UIDialog>();
            dialog.transform.Find(yes ? "_validateButton" : "_noButton").GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// Runs frames until the condition holds or the budget is spent; true if it holds.
        /// </summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            return FrameLoop.RunUntil(condition, maxFrames);
        }

        /// <summary>
        /// Runs a coroutine on a host object until it is over.
        /// </summary>
        public static void Run(IEnumerator coroutine, int maxFrames = 3000)
        {
            var host = new GameObject("ScenarioHarness").AddComponent<CoroutineHost>();
            bool done = false;
            host.StartCoroutine(Wrap(coroutine, () => done = true));
            FrameLoop.RunUntil(() => done, maxFrames);
            UnityEngine.Object.Destroy(host.gameObject);
        }

        private static IEnumerator Wrap(IEnumerator coroutine, Action done)
        {
            yield return coroutine;
            done();
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            // Each of the player's scenes holds a canvas for its popups.
            new GameObject("Popups").AddComponent<Canvas>().gameObject.AddComponent<UIPopupContainer>();
            if (scene.name == ScenarioMain.SCENE_NAME)
            {
                Main = CreateScenarioScene();
                Main.AfterSwitchLevel += sender => SceneSwitches++;
            }
            else if (!(Main is null))
            {
                _leftScenario = true;
            }
        }

        /// <summary>
        /// The objects of ScenarioScene that ScenarioMain's serialized fields point at.
        /// </summary>
        private static ScenarioMain CreateScenarioScene()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            canvas.gameObject.AddComponent<CanvasScaler>();
            var sceneryConfig = new GameObject("SceneryConfigManager").AddComponent<VTS.Sceneries.SceneryConfigManager>();
            Set(sceneryConfig, "_dirLight", sceneryConfig.gameObject.AddComponent<Light>());
            var main = new GameObject("ScenarioMain").AddComponent<ScenarioMain>();
            main.transform.SetParent(canvas.transform);
            Set(main, "_topCanvas", canvas);
            Set(main, "_aspectRatioFitter", Child<AspectRatioFitter>(main, "AspectRatio"));
            Set(main, "_watermarkImage", Child<Image>(main, "WatermarkImage").gameObject);
            Set(main, "_watermarkPanel", Child<RectTransform>(main, "WatermarkPanel").gameObject);
            Set(main, "_watermarkLabel", Child<TextMeshProUGUI>(main, "WatermarkLabel"));
            Set(main, "_behindBlocksUI", Child<RectTransform>(main, "BehindBlocksUI"));
            Set(main, "_blocksUI", Child<RectTransform>(main, "BlocksUI"));
            Set(main, "_overBlocksUI", Child<RectTransform>(main, "OverBlocksUI"));
            Set(main, "_inputBlocker", Child<CanvasGroup>(main, "InputBlocker"));
            Set(main, "_mainMenuContainer", Child<RectTransform>(main, "MainMenu"));
            Set(main, "_scenarioTopRightLayout", Child<RectTransform>(main, "ScenarioTopRight").gameObject);
            Set(main, "_screenTopRightLayout", Child<RectTransform>(main, "ScreenTopRight").gameObject);
            Set(main, "_display360", Child<RectTransform>(main, "Display360").gameObject);
            return main;
        }

        private static T Child<T>(Component parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.GetComponent<T>() ?? child.AddComponent<T>();
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Points the engine at the data shipped in 001_SYDENOR (as the start does) and at a persistent-data
        /// and cache folder under the given test folder.
        /// </summary>
        internal static void SetEngineFolders(string folder)
        {
            string root = FindProjectFolder();
            Application.dataPath = root;
            Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
            Resources.RootPath = Path.Combine(root, "Resources");
            Application.persistentDataPath = Path.Combine(folder, "persistent");
            Application.temporaryCachePath = Path.Combine(folder, "cache");
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
        }

        internal static string FindProjectFolder([CallerFilePath] string sourceFile = "")
        {
            for (var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile)); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "001_SYDENOR", "SYDENOR.csproj")))
                {
                    return Path.Combine(dir.FullName, "001_SYDENOR");
                }
            }
            throw new DirectoryNotFoundException("001_SYDENOR");
        }

        private sealed class CoroutineHost : MonoBehaviour
        {
        }
    }
}
