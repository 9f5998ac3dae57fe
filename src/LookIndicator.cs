/*
 * Shows a fading left or right look warning in world space and reports through Looked whether the
 * player has gazed at that side. ShowIndicator fades in the arrow, and sometimes the text, then
 * waits on that side's gaze trigger. HideIndicators resets everything to invisible. While an
 * indicator is up, a do-nothing MenuDummy is registered with MenuManager as an open panel. Start
 * must run before ShowIndicator, because it creates that dummy.
 */
using DG.Tweening;
using ProceduralToolkit;
using THUtils;
using UnityEngine;
using UnityEngine.UI;

public class LookIndicator : Singleton<LookIndicator> {
	[SerializeField] private Image _warnLeftIndicator;
	[SerializeField] private Image _warnRightIndicator;
	[SerializeField] private MeshRenderer[] _leftTextStuff;
	[SerializeField] private MeshRenderer[] _rightTextStuff;
	[SerializeField] private GazeTrigger _leftGazeTrigger;
	[SerializeField] private GazeTrigger _rightGazeTrigger;

	/// <summary>
	/// Reset on every ShowIndicator; becomes true on the first gaze enter afterwards.
	/// </summary>
	private bool _looked;
	public bool Looked {
		get { return _looked; }
	}

	private int _showCount;
	private bool _leftShown;
	private bool _rightShown;

	public enum LookType {
		Left,
		Right
	}

	/// <summary>
	/// Empty screen object passed to MenuManager, so the indicator counts as an open panel.
	/// </summary>
	private MenuDummy _menuDummy;

	// Use this for initialization
	protected void Start () {
		_menuDummy = new MenuDummy();
		// initial is true here so PanelDisabled is skipped, since the dummy was never enabled.
		HideIndicators(true);
	}

	public void ShowIndicator(LookType where) {
		_looked = false;
		MenuManager.Instance.PanelEnabled(_menuDummy, true);
		var gazeTrigger = where == LookType.Right ? _rightGazeTrigger : _leftGazeTrigger;
		var indicator = where == LookType.Right ? _warnRightIndicator : _warnLeftIndicator;
		indicator.gameObject.SetActive(true);
		indicator.DOFade(1, 0.5f);
		// Text shows on the first two calls whatever the side, then only the first time a side
		// appears. Example: Left, Left, Right, Left shows text on calls 1, 2 and 3, not 4.
		if (_showCount < 2 || (where == LookType.Left && !_leftShown) || (where == LookType.Right && !_rightShown)) {
		
			foreach (var meshRenderer in where == LookType.Right ? _rightTextStuff : _leftTextStuff) {
				// Alpha is zeroed before activation so the fade starts from transparent.
				meshRenderer.material.color = meshRenderer.material.color.WithA(0);
				meshRenderer.gameObject.SetActive(true);
				meshRenderer.material.DOFade(1, 0.5f);
			}
			_showCount++;
			if (where == LookType.Left) {
				_leftShown = true;
			}
			else if (where == LookType.Right) {
				_rightShown = true;
			}
		}
		gazeTrigger.GazeEnter += GazeOnGazeEnter;
		// Covers a player who is already looking when shown, so Looked need not wait for a new
		// enter event.
		if (gazeTrigger.PlayerIsLooking) {
			GazeOnGazeEnter();
		}
	}

	public void HideIndicators(bool initial = false) {
		_warnLeftIndicator.gameObject.SetActive(false);
		_warnRightIndicator.gameObject.SetActive(false);
		_warnLeftIndicator.color = Color.white.WithA(0);
		_warnRightIndicator.color = Color.white.WithA(0);

		for (int i = 0; i < _leftTextStuff.Length; i++) {
			var meshRenderer = _leftTextStuff[i];
			meshRenderer.gameObject.SetActive(false);
			meshRenderer.material.color = meshRenderer.material.color.WithA(0);
		}
		for (int i = 0; i < _rightTextStuff.Length; i++) {
			var meshRenderer = _rightTextStuff[i];
			meshRenderer.gameObject.SetActive(false);
			meshRenderer.material.color = meshRenderer.material.color.WithA(0);
		}
		if (!initial) {
			MenuManager.Instance.PanelDisabled(_menuDummy);
		}
	}

	private void GazeOnGazeEnter() {
		_looked = true;
		// Unsubscribing from both triggers makes the handler fire once per ShowIndicator,
		// whichever side was used.
		_rightGazeTrigger.GazeEnter -= GazeOnGazeEnter;
		_leftGazeTrigger.GazeEnter -= GazeOnGazeEnter;
	}

}

class MenuDummy : IMenuScreen {
	public bool NeedsPointer {
		get { return false; }
	}

	public bool IsVisible => false;

	public void Hide() {
	}

	public void Show() {
	}
}
