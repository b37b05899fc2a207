/*
 * Stand-in for the engine's scenes by name: loading a scene clears every scene object and makes
 * the named scene active; the host then builds what the scene holds.
 */
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName)
        {
            EngineLoop.Reset();
            _active = new Scene { name = sceneName };
        }
    }
}
