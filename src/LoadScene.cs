/*
 * Loads the scene chosen by the serialized SceneType through the LoadingManager singleton when
 * Load is called.
 */
using THUtils;
using UnityEngine;

public class LoadScene : MonoBehaviour
{
    public enum SceneType
    {
        Menu,
        Ingame,
        Tutorial,
        Credits
    }

    [SerializeField] private SceneType _sceneType;

    public void Load()
    {
        switch (_sceneType)
        {
            case SceneType.Menu:
                Singleton<LoadingManager>.Instance.LoadScene(THScenes.Menu);
                break;

            case SceneType.Ingame:
                // Ingame maps to the MASTERscene constant.
                Singleton<LoadingManager>.Instance.LoadScene(THScenes.MASTERscene);
                break;
            case SceneType.Tutorial:
                Singleton<LoadingManager>.Instance.LoadScene(THScenes.Tutorial);
                break;
            case SceneType.Credits:
                Singleton<LoadingManager>.Instance.LoadScene(THScenes.Credits);
                break;
        }
    }
}
