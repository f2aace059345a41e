// Stand-in for UnityEngine.SceneManagement: scenes are what the host registered with Engine.RegisterScene; loads run at the end of the frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes exist only as names registered with Engine.RegisterScene, and LoadScene,
    /// LoadSceneAsync and UnloadSceneAsync only queue work that Engine.Frame runs after LateUpdate
    /// in the same frame.
    /// </summary>
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data) => this.data = data;

        public string name => data?.name;

        public bool isLoaded => data != null && data.loaded;

    }

    internal sealed class SceneData
    {
        internal string name;
        internal bool loaded;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => Engine.loadedScenes.Count;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueUnload(sceneName);

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
