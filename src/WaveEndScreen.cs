/*
 * Plays the end-of-wave results as one DOTween sequence that counts each value up in turn: bombs
 * defused or boss points, stability, wave time and defusal bonus, then total score. After that,
 * the sequence marks a new highscore and reveals the next button. OnShow resets the screen and
 * builds the sequence, Update lets a click finish it at once, and the next button moves on to perk
 * selection. Stability is remembered between showings, so each screen counts from the previous
 * wave's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ProceduralToolkit;
using UnityEngine;
using UnityEngine.UI;
public class WaveEndScreen : MenuScreen<WaveEndScreen>
{
	#region Nested Types
	/// <summary>
	/// Groups the result texts. OnShow reads them from _defuse, and DefusalBonus may be left
	/// unassigned because every write to it is null-checked.
	/// </summary>
	[Serializable]
	private class WaveEndHolder
	{
		public Text BombsDefused;
		public Text BossPoints;
		public Text DefusalBonus;
		public Text StabilityLeft;
		public Text TotalScore;
		public Text WaveTime;
	}
	#endregion
	#region Settings
	[SerializeField]
	private float _fadeTime = 0.3f;
	[SerializeField]
	private float _stepPauseTime = 0.2f;
	#endregion
	#region Fields
	[SerializeField]
	private GameObject _bossDefetedObject;
	[SerializeField]
	private GameObject _bombsDefusedObject;
	[SerializeField]
	private GameObject[] _disableInBossWave;
	[SerializeField]
	private GameObject[] _disableInNormalWave;
	[SerializeField]
	private WaveEndHolder _defuse;
	[SerializeField]
	private Button _nextScreenButton;
	[SerializeField]
	private GameObject _perkUnlocked;
	[SerializeField]
	private AudioClip[] _goodCommanderVoices;
	[SerializeField]
	private GameObject _selectedPerksParent;
	[SerializeField]
	private PerkButton[] _selectedPerkUIButtons;
	[SerializeField]
	private GameObject _yourPerksText;
	[SerializeField]
	private GameObject[] _perksMaxedOutText;
	[SerializeField]
	private GameObject _newHighscore;
	[SerializeField]
	private GameObject _newTop10Score;
	[SerializeField]
	private AudioClip _upgradeUnlockedSound;
    [SerializeField]
    private Color _bombCountSuccessColor;
    [SerializeField]
    private Color _bombCountFailColor;
	private Sequence _sequence;
	/// <summary>
	/// Stability shown at the end of the previous wave. OnShow tweens from it to the new value and
	/// then stores the new value, so the first screen starts at 100.
	/// </summary>
	private int _lastWaveStabilityLeft = 100;
	private WaveEndHolder _holder;
	#endregion
	#region Properties
    public override bool NeedsPointer
    {
        get { return true; }
    }
	#endregion
	#region Unity
	protected override void Awake()
	{
		_nextScreenButton.onClick.AddListener(OnButton);
		base.Awake();
	}
    /// <summary>
    /// A controller click or left mouse press completes a running sequence with its callbacks.
    /// Every number jumps to its final value and the next button appears.
    /// </summary>
    private void Update()
    {
        if ( GvrController.ClickButtonDown || Input.GetMouseButtonDown(0))
        {
            if (_sequence != null && _sequence.IsPlaying())
            {
                _sequence.Complete(true);
            }
        }
    }
	/// <summary>
	/// Resets the badges and hides the next button before building the sequence. The sequence uses
	/// unscaled time, and its steps are separated by _stepPauseTime pauses.
	/// </summary>
	protected override void OnShow()
	{ 
		bool isBossWave = WaveManager.Instance.CurrentIsBossWave;
		_newTop10Score.SetActive(false);
		_newHighscore.SetActive(false);
		THUtils.UnityUtils.SetActiveAll(_perksMaxedOutText, false);
		_perkUnlocked.SetActive(false);
		_nextScreenButton.gameObject.SetActive(false);
		_holder = _defuse;
		_holder.StabilityLeft.text = _lastWaveStabilityLeft + "%";
        _holder.WaveTime.text = "0 s";
		_holder.TotalScore.text = "0 s";
        if (_holder.DefusalBonus != null)
        {
            _holder.DefusalBonus.text = "0 s";
        }
        UpdateSelectedPerks();

        _sequence = DOTween.Sequence().SetUpdate(true);
      
		if (isBossWave)
		{
			EnableObjects(true);
		}
		else
		{
			EnableObjects(false);
			int bombsDefused = 0;
            // The bomb count takes the success colour only when every bomb was defused. The tween
            // then counts from 0 to the defused count, for example from 0/8 up to 6/8 over
            // _fadeTime.
            _holder.BombsDefused.color = BombSpawner.Instance.TotalBombs == BombSpawner.Instance.DefusedBombs ? _bombCountSuccessColor : _bombCountFailColor;
			_sequence.Append(DOTween.To(() => bombsDefused, (x) =>
			{
				bombsDefused = x;
                _holder.BombsDefused.text = bombsDefused + "/" + BombSpawner.Instance.TotalBombs;
            },BombSpawner.Instance.DefusedBombs, _fadeTime));
		}
        // The perk-unlocked badge appears after the bomb count when all bombs were defused or on a
        // boss wave, unless perks are already maxed out.
        if (BombSpawner.Instance.DefusedBombs == BombSpawner.Instance.TotalBombs || isBossWave)
        { 
            if (PerkManager.Instance.PerksMaxedOut == false)
            {
                _sequence.AppendCallback(() =>
                {
                    _perkUnlocked.SetActive(true);
                });
            }
        }
		_sequence = _sequence.AppendInterval(_stepPauseTime);
		int stability = _lastWaveStabilityLeft;
		// Rounded up like the stability display, so 42.1 becomes 43. It is stored now so the next
		// showing starts from this value.
		int newStability = Mathf.CeilToInt(WaveManager.Instance.PlanetStabilityLeft);
		_lastWaveStabilityLeft = newStability;
		_sequence.Append(DOTween.To(() => stability, (x) =>
		{
			stability = x;
            _holder.StabilityLeft.text = stability + "%";
		}, newStability, _fadeTime));
		_sequence = _sequence.AppendInterval(_stepPauseTime);
		// Normal waves count up wave time and defusal bonus; boss waves count up boss points
		// instead.
		if(!isBossWave)
		{
			float waveTime = 0;
			_sequence.Append(DOTween.To(() => waveTime, (x) =>
			{
				waveTime = x;
				_holder.WaveTime.text = waveTime.ToString("N3") + " s";
			}, WaveManager.Instance.CurrentWaveTime, _fadeTime));
			_sequence = _sequence.AppendInterval(_stepPauseTime);
			float defuseTime = 0;
			_sequence.Append(DOTween.To(() => defuseTime, (x) =>
			{
				defuseTime = x;
                if (_holder.DefusalBonus != null)
                    _holder.DefusalBonus.text = defuseTime.ToString("N3");
			}, WaveManager.Instance.DefuseBonusTime, _fadeTime));
			_sequence = _sequence.AppendInterval(_stepPauseTime);
		}
		else
		{
			float points = 0;
			_sequence.Append(DOTween.To(() => points, (x) =>
			{
				points = x;
                _holder.BossPoints.text = points.ToString("N3");
			}, WaveManager.Instance.CurrentWaveSettings.BossPoints, _fadeTime));
		}
        float score = 0;
        _sequence.Append(DOTween.To(() => score, (x) =>
        {
            score = x;
            _holder.TotalScore.text = score.ToString("N3");
        }, WaveManager.Instance.TotalScoreTime, _fadeTime));


		// Comparisons are strict, so a score equal to the lowest entry earns no badge. A new best
		// shows only the highscore badge; otherwise the top-10 badge shows.
		bool newTop10Score = WaveManager.Instance.TotalScoreTime > HighscoreManager.LowestHighscore;
		bool newHighScore = WaveManager.Instance.TotalScoreTime > HighscoreManager.HighestHighscore;
		if (newTop10Score || newHighScore)
		{
			// Runs once the whole sequence finishes, including when Update completes it early.
			_sequence.OnComplete(() =>
			{
				AudioManager.Instance.PlayEffect(_upgradeUnlockedSound, Vector3.zero);
				if (newHighScore)
				{
                    _newHighscore.SetActive(true);
				}
				else
				{
                    _newTop10Score.SetActive(true);
				}
			});
		}

		_sequence.AppendCallback(() =>
		{
		  _nextScreenButton.gameObject.SetActive(true);
		});

		// The commander voice plays as soon as the screen is shown, not when the counting ends.
		if(_goodCommanderVoices != null && _goodCommanderVoices.Length > 0)
		{
			AudioManager.Instance.PlayEffect(_goodCommanderVoices.GetRandom(), this.transform.position);
		}
	}

	/// <summary>
	/// Ignored while hidden. Otherwise it asks the wave manager for perk selection before hiding
	/// this screen.
	/// </summary>
	private void OnButton()
	{
		if (IsVisible)
		{
            WaveManager.Instance.ShowPerkSelect();
			Hide();
		}
	}
	/// <summary>
	/// With no active perks the panel is hidden. Otherwise the heading or the maxed-out text shows,
	/// and button i takes active perk i, so there must be at least as many buttons as active perks.
	/// </summary>
	private void UpdateSelectedPerks()
	{
		if (PerkManager.Instance.ActivePerks.Count == 0)
		{
			_selectedPerksParent.SetActive(false);
			return;
		}
        _yourPerksText.SetActive(PerkManager.Instance.PerksMaxedOut == false);
        THUtils.UnityUtils.SetActiveAll(_perksMaxedOutText, PerkManager.Instance.PerksMaxedOut);

		_selectedPerksParent.SetActive(true);
		List<PerkBase> activePerks = PerkManager.Instance.ActivePerks;
		for (int i = 0; i < activePerks.Count; i++)
		{
			_selectedPerkUIButtons[i].SetPerk(activePerks[i]);
			_selectedPerkUIButtons[i].SetSelectedMode();
		}
	}

	/// <summary>
	/// Toggles the two object lists in opposite directions: boss waves hide _disableInBossWave and
	/// show _disableInNormalWave, and normal waves do the reverse.
	/// </summary>
	private void EnableObjects(bool bossWave)
	{
		_bombsDefusedObject.SetActive(!bossWave);
		_bossDefetedObject.SetActive(bossWave);
		for (int i = 0; i < _disableInBossWave.Length; i++)
		{
			_disableInBossWave[i].SetActive(!bossWave);
		}
		for (int i = 0; i < _disableInNormalWave.Length; i++)
		{
			_disableInNormalWave[i].SetActive(bossWave);
		}
	}
	#endregion
}
