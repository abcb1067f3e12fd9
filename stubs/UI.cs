// Stand-in for the Unity engine's UI, TextMeshPro and scene loading: values are only held, for
// the start to print.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// No other scene is written: loading one only records its name.
    /// </summary>
    public static class SceneManager
    {
        public static string loadedScene;

        public static void LoadScene(string name)
        {
            loadedScene = name;
        }
    }
}
