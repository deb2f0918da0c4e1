// Stand-in for UnityEngine.SceneManagement: scenes are the start program's registered builders, loaded one at a time.
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int m_Index;

        internal Scene(int index) { m_Index = index; }

        public string name { get { return Engine.SceneName(m_Index); } }
        public int buildIndex { get { return m_Index; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(Engine.ActiveSceneIndex); }

        // From the start program the scene loads at once; during a frame, at the end of that frame.
        public static void LoadScene(string sceneName)
        {
            int index = Engine.SceneIndex(sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.RequestLoadScene(index);
        }

        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoadScene(sceneBuildIndex); }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in handler.GetInvocationList())
            {
                try
                {
                    h(scene, mode);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
