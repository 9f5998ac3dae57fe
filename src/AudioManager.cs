/*
 * Crossfades music between audio mixer volume groups according to a game state, and plays pooled
 * sound effects. Update polls CheckEnemiesNear in the gameplay states, and that method turns the
 * nearby enemy count into a state. SwitchToState picks a fade time and calls TransitionSnapshots,
 * whose coroutine moves per-group weights toward the target group and writes them to the mixer as
 * decibel volumes. A request that arrives mid-fade is queued, and for menu-like targets or an
 * escalation the running fade is cut short so the queued one starts at once. PlayEffect spawns
 * sources from a pool and tracks looping ones per clip for StopLoopingEffect, and that table is
 * cleared on every scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AdvancedInspector;
using DG.Tweening;
using PathologicalGames;
using THUtils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

// ReSharper disable InconsistentNaming

public class AudioManager : Singleton<AudioManager>
{    
  [SerializeField]
  AudioSource _effectPrefab;
  [SerializeField]
  AudioMixer _audioMixer;
  [SerializeField]
  AudioMixerSnapshot _normalGameplay;
  [SerializeField]
  AudioMixerSnapshot _battle;
  [SerializeField]
  AudioMixerSnapshot _intenseBattle;
  [SerializeField]
  AudioMixerSnapshot _bossBattle;
  [SerializeField]
  AudioMixerSnapshot _calmAtmo;
  [SerializeField]
  AudioMixerSnapshot _mainMenu;
  [SerializeField]
  AudioMixerSnapshot _tutorial;
  [SerializeField]
  private string[] _pausePitches;
  [SerializeField]
  AudioSource[] _syncAudioSources;
  [SerializeField]
  float _audioSwitchFadeTimeUp = 2f;
  [SerializeField]
  float _audioSwitchFadeTimeDown = 2f;
  [SerializeField]
  float _enemyNearDistance = 40f;
  [SerializeField]
  int _battleEnemyNearNeeded = 15;
  [SerializeField]
  int _intenseEnemyNearNeeded = 25;
  [SerializeField]
  AnimationCurve _fadeCurve;

  SpawnPool _pool;
  float _lastEnemyNearCheck;
  /// <summary>
  /// While set, CheckEnemiesNear chooses Boss whatever the enemy count is.
  /// </summary>
  bool _forceBoss;

  Coroutine _transitionCoroutine;
  /// <summary>
  /// Target of the running or most recent fade; queued requests are compared against it to decide
  /// whether to cut the fade short.
  /// </summary>
  AudioMixerSnapshot _endSnapshot;
  AudioMixerSnapshot[] _snapshots;
  /// <summary>
  /// Linear per-group weights, indexed in the same order as _snapshots and _volumes.
  /// </summary>
  float[] _weights;
  float[] _weightsForMixer;

  [ReadOnly]
  [Inspect]
  int _enemiesNear;
  float switchFadeTime;
  string[] _volumes;
  bool _transitionActive;
  float _nextTransitionTime;
  /// <summary>
  /// Holds one pending request; a newer request made during the same fade overwrites it.
  /// </summary>
  AudioMixerSnapshot _nextTransition;
  int _totalGroups;
    
  enum GameplayState
  {
    Normal,
    Battle,
    IntenseBattle,
    Boss,
    CalmAtmo,
    MainMenu,
    Tutorial
  };

  public void TransitionSnapshots(AudioMixerSnapshot toSnapshot, float transitionTime)
  {
    // Mid-fade, the request is stored (last one wins) and started later by EndTransition. It is
    // started now only for calm, main menu or tutorial targets, or when escalating from normal or
    // battle to a louder battle snapshot.
    if (_transitionActive)
    {
      _nextTransition = toSnapshot;
      _nextTransitionTime = transitionTime;
              
      if (toSnapshot == _calmAtmo || toSnapshot == _mainMenu || toSnapshot == _tutorial)
      {
        EndTransition();
      }
      else if ((toSnapshot == _battle && _endSnapshot == _normalGameplay) || 
        (toSnapshot == _intenseBattle && (_endSnapshot == _battle || _endSnapshot == _normalGameplay)) ||
        (toSnapshot == _bossBattle && (_endSnapshot == _battle || _endSnapshot == _intenseBattle || _endSnapshot == _normalGameplay)))
        {
          EndTransition();
        }
      return;
    }
    
    _transitionActive = true;
    _transitionCoroutine = StartCoroutine(TransitionSnapshotsCoroutine(toSnapshot, transitionTime));
  }

  IEnumerator TransitionSnapshotsCoroutine(AudioMixerSnapshot toSnapshot, float transitionTime)
  {
    var startTime = Time.unscaledTime;
    _endSnapshot = toSnapshot;
    // A snapshot missing from _snapshots gives -1, so every group fades toward 0.
    var targetIndex = Array.IndexOf(_snapshots, _endSnapshot);
    while (Time.unscaledTime < startTime + transitionTime)
    {
      // Unscaled time keeps fades running while timeScale is 0. Example: transitionTime 2 and a
      // 0.02 s frame give a step of 0.01, so a full 0-to-1 swing takes 2 s.
      var transitionStep = Time.unscaledDeltaTime / transitionTime;
      for (var i = 0; i < _totalGroups; ++i)
      {
        var isTarget = i == targetIndex;
        _weights[i] = Mathf.MoveTowards(_weights[i], isTarget ? 1 : 0, transitionStep);
        _weightsForMixer[i] = _fadeCurve.Evaluate(_weights[i]);
        // A curve value of 1 gives 0 dB and 0 gives -80 dB; for example 0.5 gives -40 dB.
        _audioMixer.SetFloat(_volumes[i], -(1f-_weightsForMixer[i])*80);
      }
      yield return null;
    }
    EndTransition();
  }

  void EndTransition()
  {
    // If no fade was ever started there is nothing to stop, and any queued request stays pending.
    if (_transitionCoroutine == null || _endSnapshot == null)
    {
      return;
    }
            
    // Weights are left where they stopped, so the next fade starts from the partial mix.
    StopCoroutine(_transitionCoroutine);
    _transitionActive = false;
    if (_nextTransition != null)
    {
      // _transitionActive is already false here, so this starts a new coroutine instead of
      // queueing again.
      TransitionSnapshots(_nextTransition, _nextTransitionTime);
      _nextTransition = null;
    }
  }
    
  protected override void Awake()
  {
    // A second instance destroys itself, leaving the first persistent one.
    if (Instance != null)
    {
      Destroy(gameObject);
      return;
    }
    
    base.Awake();
    // DontDestroyOnLoad only applies to root objects, hence the unparenting first.
    transform.SetParent(null);
    DontDestroyOnLoad(gameObject);
    SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
  }

  void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
  {
    // After a load, clips that were looping can be started as loops again, and StopLoopingEffect
    // no longer finds the old sources.
    _loopingEffects.Clear();
  }

  void Start()
  {
    _pool = PoolManager.Audio;
    // The order must match _volumes and _weights; main menu, index 5, starts at full weight to
    // agree with the initial _state of MainMenu.
    _snapshots = new[] {_normalGameplay, _battle, _intenseBattle, _calmAtmo, _bossBattle, _mainMenu, _tutorial};
    _volumes = new[] {"VolumeNormal", "VolumeBattle", "VolumeIntense", "VolumeMenu", "VolumeBoss", "VolumeMainMenu", "VolumeTutorial"};
    _weights = new float[] {0, 0, 0, 0, 0, 1, 0 };
    _weightsForMixer = new float[] {0, 0, 0, 0, 0, 1, 0 };
    _totalGroups = _weights.Length;
    foreach (var source in _syncAudioSources)
    {
      // Scheduling half a second ahead on the DSP clock lets all of them start on the same sample.
      source.PlayScheduled(AudioSettings.dspTime + 0.5f);
    }
  }

  public void SetBossOverride(bool enable)
  {
    _forceBoss = enable;
  }

  public void SetMenuActive(bool active)
  {
    if (active)
    {
      SwitchToState(GameplayState.CalmAtmo);
    }
    else
    {
      // Leaving the menu re-evaluates immediately, skipping the half-second throttle.
      CheckEnemiesNear(true);
    }
  }

  public void SetMainMenu(bool active)
  {
    if (active)
    {
      SwitchToState(GameplayState.MainMenu);
    }
    else
    {
      CheckEnemiesNear(true);
    }
  }

  public void SetTutorial()
  {
          SwitchToState(GameplayState.Tutorial);
  }

  private void Update()
  {
    foreach (var s in _pausePitches)
    {
      _audioMixer.SetFloat(s, Time.timeScale);
    }

      // Only gameplay states poll enemies; calm, main menu and tutorial stay until a Set method
      // changes the state.
      switch (_state)
      {
          case GameplayState.Normal:
              CheckEnemiesNear();
              break;

          case GameplayState.Battle:
              CheckEnemiesNear();
              break;

          case GameplayState.IntenseBattle:
              CheckEnemiesNear();
              break;

          case GameplayState.Boss:
              CheckEnemiesNear();
              break;

          default:
              return;
      }
  }

  private void CheckEnemiesNear(bool ignoreLastTimeCheck = false)
  {
    // With no enemy spawner present, the music falls back to the calm atmosphere.
    if (EnemySpawn.Instance == null)
    {
      SetMenuActive(true);
      return;
    }
    if (_forceBoss)
    {
      SwitchToState(GameplayState.Boss);
      return;
    }
    // Throttles the enemy count to at most twice per second of scaled time.
    if (!ignoreLastTimeCheck && Time.time - _lastEnemyNearCheck < 0.5f)
    {
      return;
    }
    _lastEnemyNearCheck = Time.time;
    _enemiesNear = EnemySpawn.Instance.GetEnemyNearPlayerCount(_enemyNearDistance);

    // With the default thresholds of 15 and 25, 14 enemies give Normal, 15 to 24 give Battle, and
    // 25 or more give IntenseBattle.
    if (_enemiesNear < _battleEnemyNearNeeded)
    {
      SwitchToState(GameplayState.Normal);
    }
    else if (_enemiesNear < _intenseEnemyNearNeeded)
    {
      SwitchToState(GameplayState.Battle);
    }
    else
    {
      SwitchToState(GameplayState.IntenseBattle);
    }
  }

  private void SwitchToState(GameplayState state)
  {
    // Repeating the current state is ignored, so the polling does not restart fades.
    if (_state == state)
    {
      return;
    }

    // The up time is the default; the down time applies only when stepping down from a battle
    // level.
    switchFadeTime = _audioSwitchFadeTimeUp;
    switch (state)
    {
        case GameplayState.Normal:
          if (_state == GameplayState.Battle || _state == GameplayState.IntenseBattle)
          {
              switchFadeTime = _audioSwitchFadeTimeDown;
          }
          TransitionSnapshots(_normalGameplay, switchFadeTime);
          break;
        case GameplayState.Battle:
          if (_state == GameplayState.IntenseBattle)
          {
            switchFadeTime = _audioSwitchFadeTimeDown;
          }
          TransitionSnapshots(_battle, switchFadeTime);
          break;
        case GameplayState.IntenseBattle:
          TransitionSnapshots(_intenseBattle, switchFadeTime);
          break;
        case GameplayState.Boss:
          TransitionSnapshots(_bossBattle, switchFadeTime);
          break;
        case GameplayState.CalmAtmo:
          // The calm fade takes its duration from PauseManager rather than from the switch fade
          // times.
          TransitionSnapshots(_calmAtmo, PauseManager.Instance.TimescaleFadeSpeed);
          break;
      case GameplayState.MainMenu:
        TransitionSnapshots(_mainMenu, switchFadeTime);
        break;
      case GameplayState.Tutorial:
        TransitionSnapshots(_tutorial, switchFadeTime);
        break;
    }
    // Set even when TransitionSnapshots only queued the fade.
    _state = state;
  }

  GameplayState _state = GameplayState.MainMenu;
  readonly Dictionary<AudioClip, AudioSource> _loopingEffects = new Dictionary<AudioClip, AudioSource>();

  public AudioSource PlayEffect(AudioClip clip, Vector3 position, bool loop = false, Transform parent = null, float fadeinTime = 0)
  {
    if (clip == null)
    {
      return null;
    }

    // A clip may loop on only one source at a time; a second loop request returns null.
    if (loop && _loopingEffects.ContainsKey(clip))
    {
      return null;
    }

    AudioClipSettings.AudioClipSettingsHolder holder;
    var holderFound = ScriptableSingleton<AudioClipSettings>.Instance.Settings.TryGetValue(clip, out holder);

    // Uses the clip's custom source prefab from its settings when one is given, otherwise the
    // default prefab.
    var effect = _pool.Spawn(holderFound && holder.CustomAudioSourcePrefab != null ? holder.CustomAudioSourcePrefab : _effectPrefab, position, Quaternion.identity, parent);
    effect.clip = clip;
    effect.loop = loop;
    effect.volume = 1;
    // Pooled sources are reused, so clip, loop, volume and mixer group are set on every spawn.
    effect.outputAudioMixerGroup = null;
    if (loop)
    {
      _loopingEffects.Add(clip, effect);
    }
    if (holderFound)
    {
      effect.outputAudioMixerGroup = holder.MixerGroup;
      effect.volume = holder.Volume;
    }
    else
    {
      // Without settings, the clip plays at volume 1 with no mixer group, and an error is logged.
      Debug.LogError("AudioClipSettings missing for: " + clip.name, clip);
    }
    if (fadeinTime > 0)
    {
      // Fades up from 0 to the volume chosen above.
      var volume = effect.volume;
      effect.volume = 0;
      effect.DOFade(volume, fadeinTime);
    }
    effect.Play();
    return effect;
  }

  public void StopLoopingEffect(AudioClip clip, float fadeOutTime = 0)
  {
    if (!_loopingEffects.ContainsKey(clip))
    {
      return;
    }

    var source = _loopingEffects[clip];
    // Removed before fading so the same clip can start looping again while the old source fades
    // out.
    _loopingEffects.Remove(clip);
    if (fadeOutTime > 0)
    {
      source.DOFade(0, fadeOutTime).OnComplete(() => source.Stop());
    }
    else
    {
      source.Stop();
    }
  }
}
