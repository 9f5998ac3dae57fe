/*
 * Tracks which menu screens are open, showing the menu canvas in front of the player's camera
 * while any is open and hiding it when the last one closes. Screens report through PanelEnabled
 * and PanelDisabled, and after each change the UI cursor is shown only if some open screen needs a
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using THUtils;
using UnityEngine;

public class MenuManager : Singleton<MenuManager> {

    private Canvas _canvas;

	/// <summary>
	/// Reads the active state from parenting, since SetCanvasActive parents the canvas to the
	/// camera only when showing it.
	/// </summary>
	private bool CanvasActive { get { return transform.parent != null; } }

	protected override void Awake() {
		_canvas = GetComponent<Canvas>();
		base.Awake();
	}

	private void Start() {
		this.DelayExec(0, () => {
			CheckPointer();
		});
		SetCanvasActive(false);
    }

    private List<IMenuScreen> _activePanels = new List<IMenuScreen>(); 
    public void PanelEnabled(IMenuScreen panel, bool withAudio = true) {
		if(!CanvasActive) {
			SetCanvasActive(true);
			if(withAudio) AudioManager.Instance.SetMenuActive(true);
		}
        if (!_activePanels.Contains(panel)) _activePanels.Add(panel);
        CheckPointer();
    }

    public void PanelDisabled(IMenuScreen panel) {
        _activePanels.Remove(panel);
        CheckPointer();
		if(_activePanels.Count == 0) {
			SetCanvasActive(false);
			AudioManager.Instance.SetMenuActive(false);
		}
    }

	private void SetCanvasActive(bool active) {
		// In tutorial levels the canvas is left as it is, though panels are still tracked and menu
		// audio still switched.
		if(TutorialManager.LevelIsTutorial) return;
		transform.SetParent(active ? CameraAbovePlayer.Instance.transform : null);
		_canvas.enabled = active;
		if(active) {
			transform.localPosition = new Vector3(0, 0, 230);
			transform.localRotation = Quaternion.identity;
		}
	}

    private void CheckPointer() {
        var needsPointer = false;
        for (var i = 0; i < _activePanels.Count; i++) {
            if (_activePanels[i].NeedsPointer) {
                needsPointer = true;
                break;
            }
        }
        if (needsPointer) UiCursor.Instance.Show();
        else UiCursor.Instance.Hide();
    }
}
