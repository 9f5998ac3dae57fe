/*
 * Pauses and resumes the game by fading Time.timeScale to 0 or 1 while showing or hiding the pause
 * screen. Update checks the controller every frame once the intro is done. The app button toggles
 * pause. A lost controller forces a pause and shows a disconnected panel. All tweens run on
 * unscaled time so they still progress while time is stopped.
 */
using DG.Tweening;
using THUtils;
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MenuScreen<PauseManager> {

	[SerializeField] private GameObject _pauseMenu;
	[SerializeField] private Button _continueButton;
	[SerializeField] private CanvasGroup _disconnectedControllerPannel;

	[SerializeField] private float _timescaleFadeSpeed = 3;

	private bool _pause;
	private bool _controllerDisconnectedPanelShown;
	private Tween _timeTween;

	protected override void Awake() {
		base.Awake();
		// Pausing is on by default; other code can block it through AllowPause.
		AllowPause = true;
		_continueButton.onClick.AddListener(() => SetPause(false));
	}

	public void OverrideTimeScale(float value) {
		FadeTimeScale(value);
	}

	private void FadeTimeScale(float value) {
		if (_timeTween != null) {
			_timeTween.Kill();
		}
		// Kills any running fade so two tweens don't fight. SetUpdate(true) runs on unscaled time,
		// or a fade toward 0 would stall itself.
		_timeTween = DOTween.To(() => Time.timeScale, delegate(float newValue) { Time.timeScale = newValue; }, value, _timescaleFadeSpeed).SetUpdate(true);
	}

	public bool AllowPause { get; set; }

	private void SetPause(bool pause) {
		if (!AllowPause) {
			return;
		}
		// Repeated requests for the current state are ignored, so the fade is not restarted.
		if (_pause == pause) {
			return;
		}
		_pause = pause;
		if (_pause) {
			Show();
			FadeTimeScale(0);
		}
		else {
			Hide();
			FadeTimeScale(1);
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		_timeTween.Kill(false);
	}

	private void ShowControllerDisconnectedPanel() {
		_controllerDisconnectedPanelShown = true;
		_disconnectedControllerPannel.DOFade(1, 0.4f).SetUpdate(true);
	}

	private void HideDisconnectedPanel() {
		_controllerDisconnectedPanelShown = false;
		_disconnectedControllerPannel.DOFade(0, 1f).SetUpdate(true);
	}

	public void BackToMenu() {
		Singleton<LoadingManager>.Instance.LoadScene(THScenes.Menu);
	}
	
	private void Update() {
		
		// No pause input or controller checks until the intro has finished.
		if (!Singleton<IntroManager>.Instance.IntroDone) {
			return;
		}
		
		if (GvrController.AppButtonDown) {
			SetPause(!_pause);
		}

		// Skips the first second after load. The shown flag keeps this firing once per disconnect
		// instead of every frame.
		if (GvrController.State != GvrConnectionState.Connected && !_controllerDisconnectedPanelShown && Time.timeSinceLevelLoad > 1) {
			SetPause(true);
			ShowControllerDisconnectedPanel();
		}

		// Reconnecting only fades the panel out; the game stays paused until continued.
		if (_controllerDisconnectedPanelShown && GvrController.State == GvrConnectionState.Connected) {
			HideDisconnectedPanel();
		}
	}

	public override bool NeedsPointer {
		get {
			return true;
		}
	}

	public float TimescaleFadeSpeed {
		get { return _timescaleFadeSpeed; }
	}

	public void DebugTogglePause() {
	}
}
