/*
 * Moves the commander ship along a path and stages the opening of each wave. StartWave accelerates
 * the ship to a stopping point, waits for the player to look if an indicator is shown, then shows
 * the commander, starts the waves, plays a random voice clip and slowly resumes flight.
 * FlyBehindPlanet accelerates the ship until its path position wraps around. A static index map
 * registers ships on their first enable, and GetSpawnPos supplies launch points to the bomb
 * spawner.
 */
using System.Collections;
using System.Collections.Generic;
using THUtils;
using UnityEngine;
using WhiteCat.Paths;
using ProceduralToolkit;
using PathologicalGames;
using DG.Tweening;

public class CommanderShip : Singleton<CommanderShip>
{
    [SerializeField]
    int _index;

    [SerializeField]
    private List<Transform> _bombSpawnPositions;
    /// <summary>
    /// The map is static and shared by every ship, and any ship's OnDestroy clears all of its
    /// entries.
    /// </summary>
    private static Dictionary<int, GameObject> _mapping = new Dictionary<int, GameObject>();
    public static Dictionary<int, GameObject> Mapping
    {
        get
        {
            return _mapping;
        }
    }

    MoveAlongPathWithSpeed _moveAlongPath;
    [SerializeField]
    float _warpSpeed = 200;
    [SerializeField]
    float _targetPoint1 = 300, _targetPoint2 = 830;
    bool _behindPlanet;

    public bool BehindPlanet
    {
        get
        {
            return _behindPlanet;
        }
    }
    public AudioClip BombShootSound
    {
        get
        {
            return _bombShootSound;
        }
    }

    [SerializeField]
    private GameObject _commanderImage;
    [SerializeField]
    private AudioClip _bombShootSound;
    [SerializeField]
    private AudioClip[] _commanderVoices;
    [SerializeField]
    private VisManager _visManager;
    [SerializeField]
    private AudioSource _commanderAudioSource;

    protected override void Awake()
    {
        _moveAlongPath = GetComponent<MoveAlongPathWithSpeed>();
        _commanderImage.SetActive(false);
    }

    private void OnEnable()
    {
        // The first enable of a non-negative index registers the ship and deactivates it. A later
        // enable of a registered ship, or any enable with a negative index, makes that ship the
        // current instance.
        if (_index >= 0 && !_mapping.ContainsKey(_index))
        {
            _mapping.Add(_index, gameObject);
            gameObject.SetActive(false);
        }
        else
        {
            _instance = this;
        }
    }

    public List<Transform> GetSpawnPos(int amount)
    {
            // Further draws are appended while the list is short, so asking for more points than
            // exist repeats some; an empty first draw skips the loop and returns an empty list.
            var result = _bombSpawnPositions.GetRandomAmount(amount);
            amount -= result.Count;
            while (amount > 0 && result.Count > 0)
            {
                var add = _bombSpawnPositions.GetRandomAmount(amount);
                result.AddRange(add);
                amount -= add.Count;
            }
            return result;
    }

    public void StartWave(bool showLookIndicator = true)
    {
        StartCoroutine(StartWaveInternal(showLookIndicator));
    }

    public void FlyBehindPlanet()
    {
        StartCoroutine(FlyBehindPlanetInternal());
    }

    IEnumerator FlyBehindPlanetInternal()
    {
        // Path positions are taken modulo the path length, so a drop in value means the ship
        // passed the path's end and wrapped to its start, which ends the loop.
        float lastDistance = _moveAlongPath.distance % _moveAlongPath.path.length;

        while ((_moveAlongPath.distance % _moveAlongPath.path.length) >= lastDistance)
        {
            lastDistance = _moveAlongPath.distance % _moveAlongPath.path.length;
            if (_moveAlongPath.speed < _warpSpeed)
                _moveAlongPath.speed += _warpSpeed * Time.deltaTime * 2;
            yield return null;
        }
        _behindPlanet = true;
    }

    IEnumerator StartWaveInternal(bool showLookIndicator)
    {
        float target = 0;
        float distance = _moveAlongPath.distance % _moveAlongPath.path.length;

        yield return null;

        // With the defaults 300 and 830, a ship at 100 flies on to 300, a ship at 900 flies past
        // the wrap point and on to 300, and a ship at 500 flies on to 830.
        if (distance > _targetPoint2 || distance < _targetPoint1)
        {
            if (showLookIndicator)
                LookIndicator.Instance.ShowIndicator(LookIndicator.LookType.Right);
            target = _targetPoint1;

            while (distance < target || distance > _targetPoint2)
            {
                if (_moveAlongPath.speed < _warpSpeed)
                    _moveAlongPath.speed += _warpSpeed * Time.deltaTime * 2;
                yield return null;
                distance = _moveAlongPath.distance % _moveAlongPath.path.length;
            }
        }
        else
        {
            if (showLookIndicator)
                LookIndicator.Instance.ShowIndicator(LookIndicator.LookType.Left);
            target = _targetPoint2;

            while (distance < target)
            {
                if (_moveAlongPath.speed < _warpSpeed)
                    _moveAlongPath.speed += _warpSpeed * Time.deltaTime * 2;
                yield return null;
                distance = _moveAlongPath.distance % _moveAlongPath.path.length;
            }
        }

        // The ship stops dead at the target, and the tween at the end starts it again.
        _moveAlongPath.speed = 0;

        // This wait is skipped when no indicator is shown.
        while (!LookIndicator.Instance.Looked && showLookIndicator)
        {
            yield return null;
        }
        if (showLookIndicator)
            LookIndicator.Instance.HideIndicators(false);

        _commanderImage.SetActive(true);
        WaveManager.Instance.StartWaves();

        AudioClip clip = _commanderVoices.GetRandom();
        _commanderAudioSource.clip = clip;
        _commanderAudioSource.Play();

        // Keeps the commander image up for the length of the chosen clip.
        yield return new WaitForSeconds(clip.length);
        _commanderImage.SetActive(false);

        // Eases the speed from 0 to 30 over 3 seconds.
        DOTween.To(() => { return _moveAlongPath.speed; }, x => _moveAlongPath.speed = x, 30, 3).SetEase(Ease.InQuad);
    }

    private void OnDestroy()
    {
        _mapping.Clear();
    }
}
