/*
 * Plays hover-enter, hover-exit and click sounds for a UI element at its position, using this
 * instance's override clips when set and the shared AudioClipSettings defaults otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AdvancedInspector;

public class MenuButtonSounds : MonoBehaviour, IPointerClickHandler, IPointerExitHandler,
	IPointerEnterHandler
{

	[SerializeField, Group("Override")]
	private AudioClip _hoverEnter;

    [Group("Override"), SerializeField]
    private AudioClip _hoverExit;

    [Group("Override"), SerializeField]
    private AudioClip _click;

    /// <summary>
    /// Set on enter and cleared on click or exit, so an exit sound plays only after an enter that
    /// no click followed.
    /// </summary>
    private bool _hovered;

	private Button _button;

	private void Awake() {
		_button = GetComponent<Button>();
	}

	public void OnPointerClick(PointerEventData eventData) {
		// With no Button component every event plays, while a non-interactable Button silences all
		// three.
		if (_button != null && !_button.IsInteractable()) return;
		_hovered = false;
		AudioManager.Instance.PlayEffect(_click != null ? _click :
			AudioClipSettings.Instance.MenuButtonClick, transform.position);
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (_button != null && !_button.IsInteractable()) return;
		_hovered = true;
		AudioManager.Instance.PlayEffect(_hoverEnter != null ? _hoverEnter :
			AudioClipSettings.Instance.MenuButtonHoverEnter, transform.position);
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (_button != null && !_button.IsInteractable()) return;
		if (_hovered) AudioManager.Instance.PlayEffect(_hoverExit != null ? _hoverExit :
			AudioClipSettings.Instance.MenuButtonHoverExit, transform.position);
		_hovered = false;
	}

}
