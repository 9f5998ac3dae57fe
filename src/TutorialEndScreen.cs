/*
 * End-of-tutorial menu: the menu button loads the Menu scene and the continue button loads
 * MASTERscene, and showing the screen sets BlockInput on the player.
 */
using THUtils;
using UnityEngine;
using UnityEngine.UI;

public class TutorialEndScreen : MenuScreen<TutorialEndScreen>
{
    [SerializeField]
    private Button _menuButton = null;
    [SerializeField]
    private Button _continueButton = null;

    public override bool NeedsPointer => true;

    protected override void Awake()
    {
        base.Awake();

        _menuButton.onClick.AddListener(() =>
        {
            LoadingManager.Instance.LoadScene(THScenes.Menu);
        });

        _continueButton.onClick.AddListener(() =>
        {
            LoadingManager.Instance.LoadScene(THScenes.MASTERscene);

        });
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Runs inside Show's delayed step, right after the fade-in starts.
        PhysicsPlayer.Instance.BlockInput = true;
    }
}
