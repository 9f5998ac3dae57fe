using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The Credits scene: what every scene holds, the credits text and a button back to the menu.</summary>
    public static class CreditsScene
    {
        public static void Build()
        {
            MenuScene.Common(new Vector3(0, 0, -235));
            var canvas = Go<Canvas>("CreditsCanvas").transform;
            Go<Text>("CreditsText", canvas).text = "Credits";
            var back = Go<Button>("BackButton", canvas);
            back.gameObject.AddComponent<RectTransform>();
            back.gameObject.AddComponent<MenuButtonSounds>();
            back.onClick.AddListener(back.gameObject.AddComponent<LoadScene>().Set("_sceneType", LoadScene.SceneType.Menu).Load);
        }
    }
}
