namespace QuavoTo
{
    /// <summary>
    /// Told by GlobalSceneManager when a scene has been loaded (GlobalSceneManager.RegisterResponder)
    /// </summary>
    public interface GlobalSceneResponder
    {
        void OnSceneLoaded(string sceneName);
    }
}
