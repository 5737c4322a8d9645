// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager.LoadScene builds the scene the host registered.
namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
}

public static class SceneManager
{
    internal static string active = "";

    public static Scene GetActiveScene() => new Scene { name = active };

    public static void LoadScene(string sceneName)
    {
        if (Host.HasScene(sceneName))
            Host.pendingScene = sceneName;
        else
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no builder registered with Host.RegisterScene");
    }
}
