/*
 * Shows the wave manager's total score time each frame as minutes, seconds and milliseconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


	public class ScoreTimeDisplay : MonoBehaviour {

		Text _text;

		private void Awake() {
			_text = GetComponent<Text>();
		}

		private void Update() {
			var t = TimeSpan.FromSeconds(WaveManager.Instance.TotalScoreTime);
			// Hours are dropped: 75.5 seconds shows 01:15:500.
			_text.text = t.Minutes.ToString("D2") + ":" +
						 t.Seconds.ToString("D2") + ":" + 
						 t.Milliseconds.ToString("D3");
		}
	}
