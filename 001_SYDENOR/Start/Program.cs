// The start: does the engine's part and no more. It sets Application's folders, creates the GameObject that the
// first scene holds with InitializationMain (and, as scenes load, what they hold for the code), and runs frames at
// real-time pace until the application quits or the frame count given on the command line (first argument, default
// 3000) is reached; then it closes the window and answers the quit dialog as its user does. Other arguments go to
// Environment's command line, as the engine hands them on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SYDENOR.Localization;
using SYDENOR.VTS;
using SYDENOR.VTS.Main.SceneInitialization;
using SYDENOR.VTS.Page;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PLM;
using SYDENOR.VTS.PLM.PageHome;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace SYDENOR.Start
{
    public static class Program
    {
        /// <summary>
        /// Frames run after closing the window and after answering the quit dialog.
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
            // Frames last as long as the engine's do, so web replies arrive as they would.
            FrameLoop.PaceToRealTime = true;
            return Run(maxFrames);
        }

        /// <summary>
        /// Runs the first scene's InitializationMain for at most maxFrames frames, then closes the window as its
        /// user does: the application asks first (its quit dialog), the user answers Yes. 0 if the application quit.
        /// </summary>
        private static int Run(int maxFrames)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            CreatePopupCanvas();
            new GameObject("InitializationMain").AddComponent<InitializationMain>();
            Debug.Log("Start: InitializationMain created, running frames");
            List<StartStep> steps = CreateSteps();
            FrameLoop.RunUntil(() => ReportSteps(steps), maxFrames);
            Debug.Log("Start: " + Time.frameCount + " frames run" + (FrameLoop.HasQuit ? " (application quit)" : ""));

            if (!FrameLoop.HasQuit)
            {
                Debug.Log("Start: closing the window");
                Application.Quit();
                FrameLoop.RunFrames(QUIT_FRAMES);
            }
            UIDialog dialog = UnityEngine.Object.FindObjectOfType<UIDialog>();
            if (!FrameLoop.HasQuit && dialog != null)
            {
                Debug.Log("Start: quit dialog shown, answering " + dialog.ValidateButton.name);
                dialog.ValidateButton.OnPointerClick(new PointerEventData(EventSystem.current));
                FrameLoop.RunFrames(QUIT_FRAMES);
            }
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Debug.Log("Start: stopped after " + Time.frameCount + " frames" + (FrameLoop.HasQuit ? " (application quit)" : " (application did not quit)"));
            return FrameLoop.HasQuit ? 0 : 1;
        }

        /// <summary>
        /// What a loaded scene holds for the code (scenes are engine assets, not written): its popup canvas;
        /// PlayerStartScene also the page container and the object that shows the first page.
        /// </summary>
        private static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            Debug.Log("Start: scene " + scene.name + " loaded");
            CreatePopupCanvas();
            if (scene.name == UIPlayerFirstPage.PLAYER_START_SCENE_NAME)
            {
                UIPageContainer pages = new GameObject("Pages").AddComponent<Canvas>().gameObject.AddComponent<UIPageContainer>();
                pages.onPageSwitch += page => Debug.Log("Start: page " + page.GetType().Name + " shown");
                new GameObject("PlayerStartSceneInitialization").AddComponent<PlayerStartSceneInitialization>();
            }
        }

        /// <summary>
        /// The canvas each of the player's scenes, the first one too, holds for its popups.
        /// </summary>
        private static void CreatePopupCanvas()
        {
            new GameObject("Popups").AddComponent<Canvas>().gameObject.AddComponent<UIPopupContainer>();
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
