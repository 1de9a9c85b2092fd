// Stand-in for UnityEngine.SceneManagement (engine stand-in): a scene is a root object named after it, carrying its root class.
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name { get { return m_Name; } }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(string name, LoadSceneMode mode) { sceneLoaded?.Invoke(new Scene(name), mode); }

        public static Scene GetActiveScene() { return new Scene(PlayerLoop.s_ActiveScene); }

        // The load happens at the start of the next frame (as Unity does), then the operation is done.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        private static void LoadScene(string sceneName, LoadSceneMode mode) { PlayerLoop.QueueSceneLoad(sceneName, mode, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            PlayerLoop.QueueSceneLoad(sceneName, mode, op);
            return op;
        }
        public static bool UnloadScene(string sceneName)
        {
            if (!PlayerLoop.s_LoadedScenes.Contains(sceneName)) return false;
            PlayerLoop.UnloadSceneNow(sceneName);
            return true;
        }
    }
}
