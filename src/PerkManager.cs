/*
 * Keeps the active perks and the pool of perks still on offer, and ticks every active perk each
 * frame. Start loads all perk assets from Resources and activates any debug perks. DoPerkSelection
 * either skips straight to the after-selection callback or shows the selection screen. UsePerk
 * then activates the chosen perk and raises both events. A taken perk leaves the pool, so it is
 * never offered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using THUtils;
using UnityEngine;

/// <summary>
/// Manages perks throughout a level and lets the player pick one after each destroyed boss. It also distributes the effect of the current perks.
/// </summary>
public class PerkManager : Singleton<PerkManager> {
	/// <summary>
	/// The number of perks offered at once; fewer appear when the pool has fewer pickable ones.
	/// </summary>
	public const int PerkSelectionCount = 3;
	[SerializeField] private GameObject _perkUIParent;
	[SerializeField] private bool _debugDisable;
	[SerializeField] private PerkBase[] _debugActivatePerks;
	[SerializeField] private int _maxActivePerks = 6;
	private List<PerkBase> _activePerks = new List<PerkBase>();

	[SerializeField] private PerkBase _debugForceShowInPerkSelection;

	public event Action AfterPerkSelection;

	/// <summary>
	/// Perks not yet taken. It stays null when Start disables the manager in the tutorial.
	/// </summary>
	private List<PerkBase> _allPerks;

	public int MaxActivePerks {
		get { return _maxActivePerks; }
	}

	public bool PerksMaxedOut {
		get { return ActivePerks.Count >= MaxActivePerks; }
	}

	public List<PerkBase> ActivePerks {
		get { return _activePerks; }
	}

	public event Action<PerkBase> OnPerkActivated;
	
	private void Update() {
		for (int i = 0; i < ActivePerks.Count; i++) {
			ActivePerks[i].Update();
		}
	}

	private void Start() {
		if (TutorialManager.LevelIsTutorial) {
			gameObject.SetActive(false);
			return;
		}
		_allPerks = new List<PerkBase>(Resources.LoadAll<PerkBase>("Perks")); // loads all perks
		var activatePerks = new List<PerkBase>(_debugActivatePerks);
		if (WaveManager.Instance.DebugStartPerkCount > 0) {
			// Adds the configured number of random perks from the pool on top of the debug list.
			activatePerks.AddRange(_allPerks.GetRandomAmount(WaveManager.Instance.DebugStartPerkCount));
		}
		// Startup perks are activated without raising OnPerkActivated or AfterPerkSelection.
		for (int i = 0; i < activatePerks.Count; i++) {
			PerkBase perk = activatePerks[i];
			perk.Activate();
			ActivePerks.Add(perk);
			_allPerks.Remove(perk);
		}
	}

	public void UsePerk(PerkBase perk) {
		// Hides the screen, activates and records the perk, removes it from the pool, then raises
		// AfterPerkSelection before OnPerkActivated.
		PerkSelectScreen.Instance.CustomHide(perk);
		perk.Activate();
		ActivePerks.Add(perk);
		_allPerks.Remove(perk);
		AfterPerkSelectionCallback();
		CallOnPerkActivate(perk);
	}
	
	public void DoPerkSelection() {
		// Selection is skipped when debug-disabled or when not every bomb is defused, unless this
		// is a boss wave. Example: 5 bombs with 4 defused skips on a normal wave but continues on
		// a boss wave.
		if (_debugDisable || BombSpawner.Instance.TotalBombs != BombSpawner.Instance.DefusedBombs) {
			if (!WaveManager.Instance.CurrentIsBossWave) {
				AfterPerkSelectionCallback();
				return;
			}
		}
		// At the cap, the screen is not shown and play continues.
		if (ActivePerks.Count == MaxActivePerks) {
			AfterPerkSelectionCallback();
			return;
		}
		// Offers up to PerkSelectionCount random pickable perks.
		var perks = _allPerks.Where(p => p.CanBePicked).GetRandomAmount(PerkSelectionCount);
		if (_debugForceShowInPerkSelection != null) {
			// The forced perk replaces the first offer, and only once, since the field is cleared.
			perks[0] = _debugForceShowInPerkSelection;
			_debugForceShowInPerkSelection = null;
		}
		PerkSelectScreen.Instance.SetupPerksSelection(perks, ActivePerks);
		PerkSelectScreen.Instance.Show();
	}
	
	protected virtual void AfterPerkSelectionCallback() {
		Action handler = AfterPerkSelection;
		if (handler != null) {
			handler();
		}
		// Resets the time scale to 1 after listeners run, whatever it was during selection.
		Time.timeScale = 1;
	}

	protected virtual void CallOnPerkActivate(PerkBase perk) {
		Action<PerkBase> handler = OnPerkActivated;
		if (handler != null) {
			handler(perk);
		}
	}
}
