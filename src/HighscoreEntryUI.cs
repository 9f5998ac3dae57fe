/*
 * Holds the text fields showing one highscore row's initials, score and wave.
 */
using AdvancedInspector;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

	public class HighscoreEntryUI : MonoBehaviour {

		public Text Initials;
		public Text Score;
		public Text Wave;

	}
