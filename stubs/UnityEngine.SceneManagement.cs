// Stand-in for Unity's scene loading (UnityEngine.SceneManagement): the switch happens at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Host.activeScene }; }

        public static void LoadScene(string sceneName) { Host.LoadScene(sceneName); }
    }
}
