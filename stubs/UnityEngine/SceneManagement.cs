// Stand-in for Unity's scene loading: a load takes effect at the end of the frame, destroys every
// object not kept with DontDestroyOnLoad and raises sceneLoaded, where the host builds the scene.
// Scene names and order come from the host's build settings (Engine.scenes).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        private static Scene _active;
        internal static int? pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        public static void LoadScene(string sceneName) => LoadScene(Array.IndexOf(Engine.scenes, sceneName));

        internal static void Activate(int index)
        {
            _active = new Scene { name = Engine.scenes[index], buildIndex = index };
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}
