/*
 * Until the firstRunComplete PlayerPrefs key is set to nonzero, hides the start button and puts
 * the tutorial button in its place.
 */
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuButtons : MonoBehaviour {

	[SerializeField] private Button _startGame;
	[SerializeField] private Button _tutorial;

	private void Awake() {
		if (PlayerPrefs.GetInt("firstRunComplete", 0) == 0) {
			_startGame.gameObject.SetActive(false);
			// Copies position, rotation, size and the start-game label key, so the tutorial button
			// takes on the hidden button's look.
			_tutorial.transform.position = _startGame.transform.position;
			_tutorial.transform.rotation = _startGame.transform.rotation;
			_tutorial.GetComponent<RectTransform>().sizeDelta = _startGame.GetComponent<RectTransform>().sizeDelta;
			LocalizedText localizedText = _tutorial.GetComponentInChildren<LocalizedText>();
			localizedText.localizedKey = "Menu.Button.StartGame";
		}
	}
}
