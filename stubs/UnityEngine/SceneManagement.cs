// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager.LoadScene builds the scene the host registered.
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static void LoadScene(string sceneName)
    {
        if (Host.HasScene(sceneName))
            Host.pendingScene = sceneName;
        else
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no builder registered with Host.RegisterScene");
    }
}
