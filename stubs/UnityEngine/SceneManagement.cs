// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): no scene content exists, so loading a scene
// records it as the active one, destroys every root object not marked DontDestroyOnLoad and raises sceneUnloaded
// (old scene) and sceneLoaded (new scene). Build indices come from the stand-in-only list scenesInBuild.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        static Scene activeScene = new Scene("", -1);

        // Host.Reset: back to the first scene, no listeners, no build list.
        static SceneManager()
        {
            Host.onReset += () =>
            {
                activeScene = new Scene("", -1);
                scenesInBuild.Clear();
                sceneLoaded = null;
                sceneUnloaded = null;
            };
        }

        // Stand-in only: the scene names of the build settings, in build index order (the host's part fills it).
        public static List<string> scenesInBuild { get; } = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => activeScene;

        public static void LoadScene(string sceneName)
        {
            Load(sceneName, scenesInBuild.IndexOf(sceneName));
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Load(scenesInBuild[sceneBuildIndex], sceneBuildIndex);
        }

        static void Load(string sceneName, int buildIndex)
        {
            Scene oldScene = activeScene;
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null && !go.dontDestroyOnLoad)
                    Object.Destroy(go);
            }
            sceneUnloaded?.Invoke(oldScene);
            activeScene = new Scene(sceneName, buildIndex);
            Host.levelLoaded = true;
            sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
        }
    }
}
