/*
 * On click, sends the first character of this button's child label to HighscoreEnterName.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

	public class HighscoreLetterButton : MonoBehaviour {

		private void Awake() {
			var letter = GetComponentInChildren<Text>().text.Substring(0, 1);
			GetComponent<Button>().onClick.AddListener(() => {
				HighscoreEnterName.Instance.EnterLetter(letter);
			});
		}
	}
