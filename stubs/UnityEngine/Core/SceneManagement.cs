// Stand-in for the Unity engine: scenes and the scene manager. Scenes are engine assets: a loaded scene is empty.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// How a load treats the loaded scenes: it replaces them.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0
    }

    /// <summary>
    /// A loaded scene, known by its name.
    /// </summary>
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    /// <summary>
    /// Loads scenes by name, at the end of the frame: a Single load destroys every root object not
    /// kept by DontDestroyOnLoad, then raises sceneLoaded for the new, empty, scene.
    /// </summary>
    public static class SceneManager
    {
        private static Scene _activeScene = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _activeScene;

        public static void LoadScene(string sceneName)
        {
            FrameLoop.RequestSceneLoad(sceneName);
        }

        internal static void SceneLoaded(string name)
        {
            _activeScene = new Scene(name);
            sceneLoaded?.Invoke(_activeScene, LoadSceneMode.Single);
        }

        internal static void ResetScenes()
        {
            _activeScene = new Scene("");
            sceneLoaded = null;
        }
    }
}
