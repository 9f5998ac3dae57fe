/*
 * Drives the perk choice screen. SetupPerksSelection assigns the offered perks to buttons and
 * reveals them one at a time with a teleport particle, fills the row of already chosen perks,
 * hides the ammo bar and shows the picking layout. SetupDontSelectPerk fills only the chosen row
 * and shows the all-chosen layout. CustomHide plays a picked or crumbling effect over each visible
 * offer, deactivates the offers and runs the base fade-out, while a first-visit tutorial is shown
 * once, tracked in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Collections;
using TypeSafe;
using THUtils;
using DG.Tweening;
using RALVONO.Weapons;
using UnityEngine.UI;
using UnityEngine;

public class PerkSelectScreen : MenuScreen<PerkSelectScreen>
{
    [SerializeField]
    private GameObject _perkTutorialParent;
    [SerializeField]
    private Button _tutoriaslContinueButton;
    [Space]
    [SerializeField]
    private LayoutElement _perkButtonsLayoutElement;
    [SerializeField]
    private LayoutElement _pickAPerkLayoutElement;
    [SerializeField]
    private LayoutElement _allPerksChosenLayoutElement;

    [SerializeField]
    private List<PerkButton> _perkUIButtons = new List<PerkButton>();
    [SerializeField]
    private List<PerkButton> _selectedPerkUIButtons = new List<PerkButton>();

    [SerializeField]
    private float _buttonSpawnInterval = 0.2f;

    public override bool NeedsPointer => true;

    private void Start()
    {
        // Makes MenuManager.PanelDisabled wait one extra second after the fade-out finishes.
        _additionalMenuDisableDelay = 1f;

        for (int i = 0; i < _selectedPerkUIButtons.Count; i++)
        {
            // Chosen perk buttons are display only, so their Button components are made
            // non-interactable.
            _selectedPerkUIButtons[i].DisableButton();
        }
    }

    public void SetupPerksSelection(List<PerkBase> randomPerks, List<PerkBase> selectedPerks)
    {
        CheckSetupTutorial();

        // Timeline with three perks and the default 0.2 interval: callbacks fire at 0.1, 0.3 and
        // 0.5 seconds, each spawning a particle and then requesting the button's activation
        // through DelayExec with 0.3.
        Sequence buttonSequence = DOTween.Sequence();
        buttonSequence.AppendInterval(0.1f);

        // Needs no more perks than _perkUIButtons holds; buttons beyond randomPerks.Count are left
        // as they are.
        for (int i = 0; i < randomPerks.Count; i++)
        {
            _perkUIButtons[i].SetPerk(randomPerks[i]);
            _perkUIButtons[i].gameObject.SetActive(false);
            // Copy of the loop index so each callback targets its own button.
            int lambdaIndex = i;
            buttonSequence.AppendCallback(() =>
            {
                SpawnParticle(_perkUIButtons[lambdaIndex], THResources.Effects.FXRuneTeleportation.Load().GetComponent<ParticleSystem>(), true);
                
                this.DelayExec(0.3f, () =>
                {
                    _perkUIButtons[lambdaIndex].gameObject.SetActive(true);
                }, true);
            });
            buttonSequence.AppendInterval(_buttonSpawnInterval);
        }

        // SetUpdate(true) runs the sequence on unscaled time, so it proceeds even while
        // Time.timeScale is zero.
        buttonSequence.SetUpdate(true);
        buttonSequence.Play();


        UpdateSelectedPerks(selectedPerks);

        AmmoBar.Instance.ForceVisibility(false);

        SetLayoutElements(true);
    }

    private void UpdateSelectedPerks(List<PerkBase> selectedPerks)
    {
        // Needs selectedPerks.Count to be no larger than _selectedPerkUIButtons.Count.
        for (int i = 0; i < selectedPerks.Count; i++)
        {
            _selectedPerkUIButtons[i].SetPerk(selectedPerks[i]);
            _selectedPerkUIButtons[i].SetSelectedMode();
        }
    }

    public void SetupDontSelectPerk(List<PerkBase> selectedPerks)
    {
        CheckSetupTutorial();

        UpdateSelectedPerks(selectedPerks);

        SetLayoutElements(false);
    }

    private void CheckSetupTutorial()
    {
        bool showTutorial = PlayerPrefs.GetInt("perkTutorialShown", 0) == 0;
        _perkTutorialParent.SetActive(showTutorial);

        if (showTutorial)
        {
            _tutoriaslContinueButton.onClick.AddListener(() =>
            {
                _perkTutorialParent.SetActive(false);
            });
            // The flag is written as soon as the tutorial appears, so it shows only once even if
            // the continue button is never pressed.
            PlayerPrefs.SetInt("perkTutorialShown", 1);
        }
    }

    private void SpawnParticle(PerkButton perkUiButton, ParticleSystem system, bool adjustToTimescale, bool attach = false)
    {
        ParticleSystem particle = ParticleManager.Instance.PlayEffect(system, perkUiButton.transform.position, perkUiButton.transform.rotation);
        ParticleSystem[] subsystem = particle.GetComponentsInChildren<ParticleSystem>();

        if (adjustToTimescale)
        {
            for (int f = 0; f < subsystem.Length; f++)
            {
                // Speeds particles up to cancel slow motion; for example, a timeScale of 0.25
                // gives a playback speed of 4.
                subsystem[f].playbackSpeed = 1.0f / Time.timeScale;
            }
        }

        if (attach)
        {
            StartCoroutine(KeepAttached(particle, perkUiButton.transform));
        }
    }

    private IEnumerator KeepAttached(ParticleSystem particle, Transform attachTo)
    {
        // Follows the button every frame until the particle and all its children have finished.
        while (particle.IsAlive(true))
        {
            particle.transform.position = attachTo.position;
            particle.transform.rotation = attachTo.rotation;
            yield return null;
        }
    }

    private void SetLayoutElements(bool canSelectPerk)
    {
        _perkButtonsLayoutElement.gameObject.SetActive(canSelectPerk);
        _pickAPerkLayoutElement.gameObject.SetActive(canSelectPerk);

        // The picking layout and the all-chosen layout are always in opposite states.
        _allPerksChosenLayoutElement.gameObject.SetActive(!canSelectPerk);
    }

    public void CustomHide(PerkBase selectedPerk)
    {
        for (int i = 0; i < _perkUIButtons.Count; i++)
        {
            // Buttons left unused this round stay hidden and get no effect.
            if (!_perkUIButtons[i].gameObject.activeSelf)
                continue;
            ParticleSystem particle;
            // Compared by reference against the perk the player chose.
            if(_perkUIButtons[i].Perk == selectedPerk)
            {
                particle = THResources.Effects.FXRunePicked.Load().GetComponent<ParticleSystem>();
            }
            else
            {
                particle = THResources.Effects.FXRuneCrumbling.Load().GetComponent<ParticleSystem>();
            }

            // No timescale adjustment here, but the effect is attached and follows the button.
            SpawnParticle(_perkUIButtons[i], particle, false, true);
            _perkUIButtons[i].gameObject.SetActive(false);
        }


        // Runs after the effects are spawned, so the offer buttons vanish at once while the panel
        // itself fades.
        base.Hide();


    }
}
