using System;
using System.Collections;
using THUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes by their generated id. Lives across scene loads; every scene holds one, and a
/// scene's copy removes itself when one was already brought from an earlier scene.
/// </summary>
public class LoadingManager : Singleton<LoadingManager>
{
    public event Action LoadingRequested;
    public event Action LoadingFinished;

    protected override void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        base.Awake();
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
    }

    public void LoadScene(THScenes scene)
    {
        var handler = LoadingRequested;
        if (handler != null) handler();
        // The old scene's listeners go with it; the new scene's objects subscribe while it loads.
        LoadingRequested = null;
        LoadingFinished = null;
        // The time scale outlives the scene, so a load from the pause menu would start frozen.
        Time.timeScale = 1;
        SceneManager.LoadScene(scene.ToString());
    }

    private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StartCoroutine(RaiseLoadingFinished());
    }

    /// <summary>
    /// Waits one frame, so the new scene's objects have run Start before they hear of it.
    /// </summary>
    private IEnumerator RaiseLoadingFinished()
    {
        yield return null;
        var handler = LoadingFinished;
        if (handler != null) handler();
    }
}
