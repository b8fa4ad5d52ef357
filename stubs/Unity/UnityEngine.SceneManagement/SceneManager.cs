// Stand-in for UnityEngine.SceneManagement: no scene content; the active scene index and the build list are set by the start.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }

        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Scene names by build index; set by the start.</summary>
        public static string[] BuildScenes { get; set; } = Array.Empty<string>();

        /// <summary>Index of the active scene; settable by the start.</summary>
        public static int ActiveSceneIndex { get; set; }

        /// <summary>Raised when a scene load completes, so the start can build the loaded scene's objects.</summary>
        public static event Action<Scene> SceneLoadCompleted;

        static int? pendingScene;

        public static Scene GetActiveScene() => new Scene
        {
            buildIndex = ActiveSceneIndex,
            name = ActiveSceneIndex >= 0 && ActiveSceneIndex < BuildScenes.Length ? BuildScenes[ActiveSceneIndex] : null,
        };

        /// <summary>Like Unity, the load completes at the end of the frame: objects not kept by DontDestroyOnLoad are destroyed, then SceneLoadCompleted is raised.</summary>
        public static void LoadScene(int sceneBuildIndex) => pendingScene = sceneBuildIndex;

        internal static void CompletePendingLoad()
        {
            if (pendingScene == null)
                return;
            ActiveSceneIndex = pendingScene.Value;
            pendingScene = null;
            PlayerLoop.DestroySceneObjects();
            SceneLoadCompleted?.Invoke(GetActiveScene());
        }

        public static void LoadScene(string sceneName) => LoadScene(Array.IndexOf(BuildScenes, sceneName));
    }
}
