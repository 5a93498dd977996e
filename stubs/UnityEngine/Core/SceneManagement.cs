// Stand-in for the Unity engine: scenes and the scene manager. Scenes are engine assets: a loaded scene is empty.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Whether a load replaces the loaded scenes or adds to them.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>
    /// A loaded scene, known by its name.
    /// </summary>
    public struct Scene : IEquatable<Scene>
    {
        internal Scene(int handle, string name)
        {
            this.handle = handle;
            this.name = name;
        }

        public int handle { get; }
        public string name { get; }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene scene && Equals(scene);
        public override int GetHashCode() => handle;
    }

    /// <summary>
    /// Loads scenes by name, at the end of the frame: a Single load destroys every root object not
    /// kept by DontDestroyOnLoad, then raises sceneLoaded for the new, empty, scene.
    /// </summary>
    public static class SceneManager
    {
        private static int _lastHandle = 1;
        private static Scene _activeScene = new Scene(1, "");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene DontDestroyOnLoadScene { get; } = new Scene(-1, "DontDestroyOnLoad");

        public static Scene GetActiveScene() => _activeScene;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            FrameLoop.RequestSceneLoad(sceneName, mode, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Loads at the end of a frame; the operation stays at 0.9 while allowSceneActivation is false.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new SceneLoadOperation();
            FrameLoop.RequestSceneLoad(sceneName, mode, operation);
            return operation;
        }

        internal static void SceneLoaded(string name, LoadSceneMode mode)
        {
            var scene = new Scene(++_lastHandle, name);
            if (mode == LoadSceneMode.Single)
            {
                _activeScene = scene;
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void ResetScenes()
        {
            _activeScene = new Scene(++_lastHandle, "");
            sceneLoaded = null;
        }
    }

    /// <summary>
    /// The load of a scene, done when the scene is loaded.
    /// </summary>
    internal sealed class SceneLoadOperation : AsyncOperation
    {
        internal SceneLoadOperation()
        {
            SetProgress(0.9f);
        }

        internal void Finish()
        {
            SetDone();
        }
    }
}
