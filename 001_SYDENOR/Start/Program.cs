// The start: does the engine's part and no more. It sets Application's folders, creates the GameObject that the
// first scene holds with InitializationMain, and runs frames until the application quits or the frame count given
// on the command line (first argument, default 3000) is reached. Other arguments go to Environment's command line,
// as the engine hands them on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using SYDENOR.Localization;
using SYDENOR.UIStyle;
using SYDENOR.VTS;
using SYDENOR.VTS.Main.SceneInitialization;
using SYDENOR.VTS.PL;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.Start
{
    public static class Program
    {
        /// <summary>
        /// Frames run after each request to close the window, so the application can answer it.
        /// </summary>
        private const int QUIT_FRAMES = 50;

        public static int Main(string[] args)
        {
            int maxFrames = args.Length > 0 && int.TryParse(args[0], out int frames) ? frames : 3000;
            string root = FindProjectFolder();
            Application.dataPath = root;
            Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
            Resources.RootPath = Path.Combine(root, "Resources");
            Application.persistentDataPath = Environment.GetEnvironmentVariable("VTS_PERSISTENT_DATA") ?? Path.Combine(Path.GetTempPath(), "VTS_Player", "persistent");
            Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "VTS_Player", "cache");
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
            Debug.Log("Start: data " + Application.dataPath + ", streaming assets " + Application.streamingAssetsPath + ", persistent data " + Application.persistentDataPath);
            SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Start: scene " + scene.name + " loaded");
            WireTransitionDisplay();
            // The UnknownBlockInfo prefab is the library's default block (a value the asset holds), so a block type
            // the library does not know is built as an UnknownBlock.
            Resources.Load<GameObject>("BlockInfo/UnknownBlockInfo").GetComponent<SYDENOR.VTS.Graphs.UnknownBlockInfo>().isDefaultBlock = true;

            new GameObject("InitializationMain").AddComponent<InitializationMain>();
            Debug.Log("Start: InitializationMain created, running frames");
            List<StartStep> steps = CreateSteps();
            FrameLoop.RunUntil(() => ReportSteps(steps), maxFrames);
            Debug.Log("Start: " + Time.frameCount + " frames run" + (FrameLoop.HasQuit ? " (application quit)" : ""));

            // At the end the window is closed, as its user does: the application may ask first (its quit
            // dialog), then a second close goes through.
            for (int i = 0; i < 2 && !FrameLoop.HasQuit; i++)
            {
                Debug.Log("Start: closing the window");
                Application.Quit();
                FrameLoop.RunFrames(QUIT_FRAMES);
            }
            Debug.Log("Start: stopped after " + Time.frameCount + " frames" + (FrameLoop.HasQuit ? " (application quit)" : " (application did not quit)"));
            return FrameLoop.HasQuit ? 0 : 1;
        }

        /// <summary>
        /// The transition overlay's prefab (UITransitionDisplay, which TransitionManager instantiates), wired as
        /// the editor would have it: prefabs are engine assets and the repository holds none, so the engine's
        /// stand-in gives its references unset. Each serialized reference of its script points at a child
        /// carrying that component; its scripts also ask the root for a Canvas, the panel for a RawImage, the
        /// spinner and the progress bar for their style.
        /// </summary>
        private static void WireTransitionDisplay()
        {
            GameObject prefab = (GameObject)Resources.Load("UITransitionDisplay");
            UITransitionDisplay display = prefab.GetComponent<UITransitionDisplay>();
            foreach (FieldInfo field in typeof(UITransitionDisplay).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!field.IsDefined(typeof(SerializeField), false) || !typeof(Component).IsAssignableFrom(field.FieldType) || field.GetValue(display) as UnityEngine.Object != null)
                {
                    continue;
                }
                // The loading text's localizer sits on that text.
                GameObject part = field.FieldType == typeof(UILocalizer) && display.LoadingText != null ? display.LoadingText.gameObject : CreatePrefabPart(field.Name, prefab.transform);
                Type partType = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
                field.SetValue(display, partType == typeof(Transform) ? part.transform : part.AddComponent(partType));
            }
            prefab.AddComponent<Canvas>();
            prefab.transform.Find("_transitionPanel").gameObject.AddComponent<RawImage>();
            prefab.transform.Find("_spinner").gameObject.AddComponent<UIGraphicStyle>();
            prefab.transform.Find("_progressFill").gameObject.AddComponent<UIGraphicStyle>();
        }

        /// <summary>
        /// A child object of a prefab, itself an asset (no messages, not in the scene).
        /// </summary>
        private static GameObject CreatePrefabPart(string name, Transform parent)
        {
            ConstructorInfo assetConstructor = typeof(GameObject).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(string), typeof(bool) });
            GameObject part = (GameObject)assetConstructor.Invoke(new object[] { name, true });
            part.transform.SetParent(parent, false);
            return part;
        }

        /// <summary>
        /// A step of the start, seen from outside: logged once, at the end of the frame where it is done.
        /// </summary>
        private sealed class StartStep
        {
            public Func<bool> IsDone;
            public Func<string> Describe;
            public bool Reported;
        }

        /// <summary>
        /// The steps of InitializationMain's coroutine, read from the state they leave (the singletons
        /// are only read once they exist, so watching them creates none).
        /// </summary>
        private static List<StartStep> CreateSteps()
        {
            return new List<StartStep>
            {
                new StartStep
                {
                    IsDone = () => !string.IsNullOrEmpty(VTSEngineWebApi.ConfigFileWebAPI),
                    Describe = () => "config read (environment " + PlayerPrefs.GetInt("VTS_ConnectionEnvironment", 0) + "): WebAPI " + VTSEngineWebApi.ConfigFileWebAPI + ", Perform " + VTSEngineWebApi.ConfigFilePerform + ", Authentication " + VTSEngineWebApi.ConfigFileOAuth
                },
                new StartStep
                {
                    IsDone = () => !string.IsNullOrEmpty(VTSInfos.Version),
                    Describe = () => "version " + VTSInfos.Version + ", application " + VTSInfos.App
                },
                new StartStep
                {
                    IsDone = () => PersistentSingleton<VTSEngine>.Exists && VTSEngine.Instance.DefaultVariables != null,
                    Describe = () => "engine initialised, block library loaded: " + VTSEngine.Instance.BlocksInfoByType.Count + " block types (" + string.Join(", ", VTSEngine.Instance.BlocksInfoByType.Keys) + ")"
                },
                new StartStep
                {
                    IsDone = () => PersistentSingleton<VTSPlayer>.Exists && VTSPlayer.Instance.UserOptions != null,
                    Describe = () => "player initialised"
                },
                new StartStep
                {
                    IsDone = () => PersistentSingleton<VTSEngine>.Exists && VTSEngine.Instance.SceneBlocksFactory != null,
                    Describe = () => "block factories built (scenario and scene)"
                },
                new StartStep
                {
                    IsDone = () => PersistentSingleton<VTSEngine>.Exists && VTSEngine.Instance.ApplicationData != null && PersistentSingleton<LocalizationManager>.Exists,
                    Describe = () => "application texts loaded, language " + LocalizationManager.Instance.GetAppLanguage()
                }
            };
        }

        /// <summary>
        /// Logs the steps done since the last call; never asks the loop to stop.
        /// </summary>
        private static bool ReportSteps(List<StartStep> steps)
        {
            foreach (StartStep step in steps)
            {
                if (!step.Reported && step.IsDone())
                {
                    step.Reported = true;
                    Debug.Log("Start: " + step.Describe());
                }
            }
            return false;
        }

        /// <summary>
        /// The 001_SYDENOR folder, which holds StreamingAssets and Resources, found upward from the program,
        /// else from the current folder, else from this source file (the build folder may lie elsewhere).
        /// </summary>
        private static string FindProjectFolder([CallerFilePath] string sourceFile = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), Path.GetDirectoryName(sourceFile) })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "SYDENOR.csproj")))
                    {
                        return dir.FullName;
                    }
                    if (File.Exists(Path.Combine(dir.FullName, "001_SYDENOR", "SYDENOR.csproj")))
                    {
                        return Path.Combine(dir.FullName, "001_SYDENOR");
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
