/*
 * Runs the game's wave loop as a state machine that Update advances once per frame according to
 * the current WaveStatus. A wave begins in StartNextWave, on intro end or after perk selection,
 * and may first play a scripted special event. It then counts down a warmup, starts the spawners
 * and runs a timer until the bombs explode, all are defused, or a boss coroutine finishes. Each of
 * these endings goes through EndWave, which scores the wave and enters WaitingOnEnemies; once no
 * enemies remain, the flow passes AfterWaveDelay and WaveEndSpecials to the wave-end screen, then
 * perk selection, and back to StartNextWave. Player death or too much crater area ends the run in
 * GameOver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AdvancedInspector;
using DG.Tweening;
using Google2u;
using RALVONO.Pickup;
using RALVONO.Weapons;
using UnityEngine;
using WhiteCat.Paths;
using THUtils;
using TypeSafe;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class WaveManager : Singleton<WaveManager>
{
    /// <summary>
    /// Update does per-frame work only in WarmupBeforeWaveStart, Starting, Active,
    /// WaitingOnEnemies, WaveEndSpecials and WaveEndSpecialRotatePlanet; every other state is left
    /// only by a method call or a delayed callback.
    /// </summary>
    public enum WaveStatus
    {
        Intro,
        WarmupBeforeWaveStart,
        Starting,
        Active,
        WaitingOnEnemies,
        AfterWaveDelay,
        WaveEndSpecials,
        WaveEndSpecialRotatePlanet,
        WaveEndSpecialAnimation,
        WaveEndScreen,
        SelectingPerk,
        WaitForLookSide,
        GameOver
    }

    /// <summary>
    /// One scripted event tied to a wave number, played either before that wave starts or before
    /// its end screen.
    /// </summary>
    [Serializable]
    public class SpecialDestructionSettings
    {
        public enum Location
        {
            BeforeWaveEnd,
            BeforeWaveStart
        }

        /// <summary>
        /// Index into CommanderShip.Mapping that SpecialWaveFinished enables; a negative value
        /// enables none.
        /// </summary>
        public int CommanderShipToUseAfterEvent;
        /// <summary>
        /// When true, CheckStartSpecialWaveStuff does not aim the camera at the spawned position,
        /// and SpecialDestructibleEventNeedsDestroyable reports false.
        /// </summary>
        public bool NoDestruction;

        /// <summary>
        /// Filled at runtime by SetSpecialWaveDestructiblePosition; camera aiming,
        /// SpecialWaveExplosionTrigger and SpecialWormAppear read its position.
        /// </summary>
        [ReadOnly] public Transform SpawnedObjectPositionHolder;

        public Location StartType;

        /// <summary>
        /// Compared with CurrentWave, which starts at 0; only the first entry whose Wave matches is
        /// ever considered.
        /// </summary>
        public int Wave;

        /// <summary>
        /// Angles in degrees for RotateAround: XOffset turns about the look-at transform's up axis,
        /// then YOffset about its right axis.
        /// </summary>
        public float XOffset;
        public float YOffset;
    }

    /// <summary>
    /// Raised once per wave when the warmup countdown reaches 3 seconds; WaveStart fires in the
    /// Starting state and WaveEnd when the end screen opens.
    /// </summary>
    public event Action<int> WaveWarmup;
    public event Action<int> WaveStart;
    public event Action<int> WaveEnd;

    /// <summary>
    /// Length of the warmup countdown in seconds, reloaded into _waitingTimeLeft by
    /// BombStartTriggered.
    /// </summary>
    [SerializeField] private float _timeBetweenWaves = 5f;

    /// <summary>
    /// Share of planet area that may be destroyed before the run ends; 50 means a
    /// DestroyedPlanetArea of 0.5.
    /// </summary>
    [SerializeField] [RangeValue(0, 100)] private float _gameOverAfterDestroyedPercentage = 50f;

    [SerializeField] private float _waveEndNearScale = 1.2f;
    [SerializeField] private float _afterWaveEndDelay = 1f;

    /// <summary>
    /// Seconds EndWave allows before WaitingOnEnemies starts beaming out the remaining enemies.
    /// </summary>
    [SerializeField] private float _forceKillEnemyTime = 5f;

    /// <summary>
    /// Defuse bonus is seconds left times this value; with 2, defusing with 12 s left adds 24 to
    /// the score.
    /// </summary>
    [SerializeField] private float _defusalScoreMultiplier = 2;

    [SerializeField] private float _menuCamDistance = 200;
    [SerializeField] private float _menuCamZoomTime = 3;
    /// <summary>
    /// Time scale applied one second after the wave-end screen opens; InstanceOnAfterPerkSelection
    /// restores 1.
    /// </summary>
    [SerializeField] private float _menuTimeScale = 0.1f;

    [SerializeField] private Renderer _explodeBarRenderer;
    [SerializeField] private AudioClip _waveEndSound;
    [SerializeField] private GameObject[] _disableOnPlanetExplode;
    [SerializeField] private ParticleSystem _planetExplodeParticlePrefab;
    [SerializeField] private AudioClip _waveStartSound;
    [SerializeField] private Transform _cameraParent;
    /// <summary>
    /// Searched by wave number; the list index also selects the
    /// SpecialDestructibleAnimationEvents.Mapping entry and the crater made by
    /// CreateSpecialDestructibleCrater.
    /// </summary>
    [SerializeField] private List<SpecialDestructionSettings> _specialDestructibleEvents;
    [SerializeField] private AudioClip _specialDestructibleExplosionSound;

    [SerializeField] private EnemyBase _walkingBombPrefab;

    /// <summary>
    /// Gives non-boss waves the same 10000000-second timer as boss waves, so the timer does not end
    /// them in practice.
    /// </summary>
    [Group("Debug")] [SerializeField] private bool _infiniteWave;
    [Group("Debug")] [SerializeField] private int _debugStartWave;
    [SerializeField] [Group("Debug")] private int _debugCraterCount;
    [SerializeField] [Group("Debug")] private int _debugStartPerkCount;
    
    [Group("JetpackTwins")]
    [SerializeField] private float _spawnSecondJetpackTwinAt = 0.5f;

    /// <summary>
    /// Looping warning sound started at 3 seconds left and stopped by EndWave.
    /// </summary>
    [SerializeField] private AudioClip _3sLoop;

    private WaveStatus _waveStatus;
    /// <summary>
    /// Shared countdown: warmup time in WarmupBeforeWaveStart, then the grace time before
    /// force-killing enemies in WaitingOnEnemies.
    /// </summary>
    private float _waitingTimeLeft;
    /// <summary>
    /// Seconds into the wave timer; once it reaches _waveLengthTime the bomb explosion path runs.
    /// </summary>
    private float _waveTimeElapsed;
    private bool _warningStarted;
    private float _waveLengthTime;
    /// <summary>
    /// Set at 10 seconds left and cleared in EndWave.
    /// </summary>
    private bool _nearWaveEnd;
    /// <summary>
    /// Run score: one point per second of active bomb-wave time plus defuse and boss bonuses;
    /// compared with the lowest highscore at game over.
    /// </summary>
    private float _totalScoreTime;
    private float _currentWaveTime;
    private float _defuseBonusTime;
    private bool _bombsDefused;
    /// <summary>
    /// Holds -1 after a check that found no event for the current wave and start type.
    /// </summary>
    private int _specialEventIndex;
    /// <summary>
    /// Created on first use and reused as the camera's look target for special events.
    /// </summary>
    private Transform _waveSpecialLookAt;
    /// <summary>
    /// Sphere that blocks bomb spawns around the start position; destroyed at the first EndWave.
    /// </summary>
    private GameObject _wave0NoBombSpawn;

    /// <summary>
    /// Starts at -1 so the first StartNextWave moves to wave 0.
    /// </summary>
    [ReadOnly] [Inspect] private int _currentWave = -1;
    private WaveType _currentWaveType;
    private bool _waveWarmupStarted;
    private StringBuilder _sb = new StringBuilder();
    
    public bool AllowPlayerDamage
	{
		// Damage applies only while the wave timer runs or while leftover enemies are being
		// cleared.
		get { return _waveStatus == WaveStatus.WaitingOnEnemies || _waveStatus == WaveStatus.Active; }
	}

	public bool CurrentIsBossWave
    {
        // Every wave type except Bombs counts as a boss wave: it gets the 10000000-second timer,
        // no time score and BossPoints at the end.
        get { return _currentWaveType != WaveType.Bombs; }
    }

    public int CurrentWave
    {
        get { return _currentWave; }
    }

    public GSWavesRow CurrentWaveSettings
    {
        get
        {
            int rowCount = GSWaves.Instance.Rows.Count;
            // Past the sheet's end the last three rows repeat: with 20 rows, wave 20 uses row 17,
            // 21 row 18, 22 row 19 and 23 row 17 again.
            if (CurrentWave >= rowCount)
                return GSWaves.Instance.Rows[rowCount - 3 + ((CurrentWave - rowCount) % 3)];
            return GSWaves.Instance.Rows[CurrentWave];
        }
    }

    public float CurrentWaveTime
    {
        get { return _currentWaveTime; }
    }

    public int DebugCraterCount
    {
        get { return _debugCraterCount; }
    }

    public int DebugStartPerkCount
    {
        get { return _debugStartPerkCount; }
    }

    public float DefuseBonusTime
    {
        get { return _defuseBonusTime; }
    }

    public float GameOverAfterDestroyedPercentage
    {
        get { return _gameOverAfterDestroyedPercentage; }
    }

    public float GlobalDamageMultiplier
    {
        get { return CurrentWaveSettings.DamageMultiplier; }
    }

    public bool IsInEndlessMode
    {
        // Same threshold at which CurrentWaveSettings starts cycling the last three rows.
        get { return CurrentWave >= GSWaves.Instance.Rows.Count; }
    }

    public float NoBombSpawnRadius
    {
        get { return CurrentWaveSettings.NoBombSpawnRadius; }
    }

    public float PlanetStabilityLeft
    {
        get
        {
            // With 50 the limit is 0.5; destroyed area between 0 and that limit is passed to Map
            // with the output range 100 to 0.
            var maxDestroyed = GameOverAfterDestroyedPercentage / 100;
            var currentDestroyed = CraterManager.Instance.DestroyedPlanetArea;
            return currentDestroyed.Map(0, maxDestroyed, 100, 0);
        }
    }

    public int SpecialDestructibleEventCount
    {
        get { return _specialDestructibleEvents.Count; }
    }

    public float TotalScoreTime
    {
        get { return _totalScoreTime; }
    }

    public bool WaveActive
    {
        get { return CurrentWaveStatus == WaveStatus.Active; }
    }

    public float WaveLengthTime
    {
        get { return _waveLengthTime; }
    }

    public float WaveTimeLeft
    {
        // Reaches zero or below when the timer expires; EndWave uses it for the defuse bonus.
        get { return WaveLengthTime - _waveTimeElapsed; }
    }

    public WaveStatus CurrentWaveStatus
    {
        get { return _waveStatus; }
        set { _waveStatus = value; }
    }

    private void Start()
    {
        // Bomb defusal, player death, perk choice and intro end are the external triggers that
        // drive the state machine.
        BombSpawner.Instance.AllBombsDefused += InstanceOnAllBombsDefused;
        PhysicsPlayer.Instance.Died += InstanceOnDied;

        _waitingTimeLeft = _timeBetweenWaves;

        // The explode bar starts empty; Active scrolls it toward 0.5 and EndWave tweens it back to
        // 0.
        _explodeBarRenderer.material.mainTextureOffset = new Vector2(0, 0);
        PerkManager.Instance.AfterPerkSelection += InstanceOnAfterPerkSelection;

        IntroManager.Instance.OnIntroFinished += StartNextWave;

        // Wave 0 gets a no-bomb-spawn sphere on the NoBombSpawning layer, placed at the player's
        // start with the planet radius.
        _wave0NoBombSpawn = new GameObject("NoBombSpawn");
        _wave0NoBombSpawn.transform.position = PhysicsPlayer.Instance.transform.position;
        _wave0NoBombSpawn.layer = LayerMask.NameToLayer("NoBombSpawning");
        var sc = _wave0NoBombSpawn.AddComponent<SphereCollider>();
        sc.radius = PlanetMarker.Radius;
        GSWaves.Instance.GetRow(GSWaves.rowIds.Wave1);
    }

    private void Update()
    {
        switch (CurrentWaveStatus)
        {
            case WaveStatus.Intro:
                break;


            case WaveStatus.WaveEndSpecialAnimation:
                break;

            case WaveStatus.WaveEndSpecialRotatePlanet:
                // Waits until the camera is within 5 units of the override target set by
                // CheckStartSpecialWaveStuff.
                if (CameraAbovePlayer.Instance.DistanceToViewTarget > 5)
                    break;

                // The animation starts only once the commander ship is missing, inactive or behind
                // the planet.
                if (CommanderShip.Instance == null || !CommanderShip.Instance.gameObject.activeSelf ||
                    CommanderShip.Instance.BehindPlanet)
                {
                    // On wave 0 the player must also have looked toward the indicator shown by
                    // CheckStartSpecialWaveStuff.
                    if (CurrentWave == 0)
                    {
                        if (!LookIndicator.Instance.Looked)
                            break;
                        //We are allowed to progress
                        LookIndicator.Instance.HideIndicators(false);
                    }

                    // Enables the animation object whose index matches the event; Update idles in
                    // WaveEndSpecialAnimation, and SpecialWaveFinished is this class's way out of
                    // it.
                    SpecialDestructibleAnimationEvents.Mapping[_specialEventIndex].SetActive(true);
                    if (CommanderShip.Instance != null)
                        CommanderShip.Instance.gameObject.SetActive(false);

                    CurrentWaveStatus = WaveStatus.WaveEndSpecialAnimation;
                }

                break;

            case WaveStatus.WaveEndSpecials:
                // Runs a BeforeWaveEnd event for this wave if one exists, otherwise opens the end
                // screen; either call changes the state, so this branch runs for a single frame.
                if (!CheckStartSpecialWaveStuff(SpecialDestructionSettings.Location.BeforeWaveEnd))
                {
                    ShowWaveEndScreen();
                }

                break;

            case WaveStatus.WarmupBeforeWaveStart:
                _waitingTimeLeft -= Time.deltaTime;

                // Recomputed on each warmup frame; boss waves and debug infinite waves get
                // 10000000 seconds, so only their own endings apply.
                _waveLengthTime = CurrentWaveSettings.WaveDuration;
                if (_infiniteWave || CurrentIsBossWave)
                    _waveLengthTime = 10000000;

                _waveTimeElapsed = 0f;
                // Fires once per wave, 3 seconds before the countdown ends (with the default 5
                // seconds, 2 seconds into warmup); Starting clears the flag.
                if (_waitingTimeLeft <= 3f && !_waveWarmupStarted)
                {
                    PhysicsPlayer.Instance.BlockInput = false;
                    OnWaveWarmup(_currentWave);
                    _waveWarmupStarted = true;
                    if (!CurrentIsBossWave)
                    {
						BombSpawner.Instance.UpdateSpawnProbabilities(CurrentWave);
						BombSpawner.Instance.StartWave(CurrentWaveSettings.Bombs, null);
                        // The handler unsubscribes itself, so each subscription made here is
                        // consumed by one last-bomb launch.
                        BombSpawner.Instance.LastBombLaunched += InstanceOnLastBombLaunched;

                        WaveIntro.Instance.Show();
                    }
                }

                // Warmup ends at zero; Starting then sets Active in the same frame it runs.
                if (_waitingTimeLeft <= 0)
                {
                    CurrentWaveStatus = WaveStatus.Starting;
                }
                break;

            case WaveStatus.Starting:

                
                _currentWaveTime = 0;
                // Boss waves enable EnemySpawn here; bomb waves enable it later in
                // InstanceOnLastBombLaunched.
                if (CurrentIsBossWave)
                {
                    EnemySpawn.Instance.SetSpawnValues(CurrentWaveSettings);
                    EnemySpawn.Instance.SetActive(true);
                }

                MineSpawner.Instance.StartWave(CurrentWaveSettings.Mines);
                FunnyCommanderLinesConfig.Instance.WaveStarted(CurrentWave);
                PickupManager.Instance.SetSpawnTimes(CurrentWaveSettings);
                AudioManager.Instance.SetMenuActive(false);
                CurrentWaveStatus = WaveStatus.Active;
                _warningStarted = false;
                _waveWarmupStarted = false;
                if (WaveStart != null)
                    WaveStart(CurrentWave);
                break;

            case WaveStatus.WaitingOnEnemies:
                
                // EndWave loads this countdown with _forceKillEnemyTime; after it runs out, the
                // remaining enemies are beamed out each frame until none are left.
                _waitingTimeLeft -= Time.deltaTime;

                if (_waitingTimeLeft <= 0 && CurrentWaveStatus == WaveStatus.WaitingOnEnemies)
                {
                    EnemySpawn.Instance.BeamOutKillAllEnemies();
                }

                if (EnemySpawn.Instance.ActiveEnemies.Count == 0)
                {
                    AllEnemiesDead();
                }

                break;

            case WaveStatus.Active:
                if (!CurrentIsBossWave)
                {
                    // Score grows by one point per second of bomb-wave time; boss waves score only
                    // BossPoints.
                    _totalScoreTime += Time.deltaTime;
                }

                _currentWaveTime = CurrentWaveTime + Time.deltaTime;
                _waveTimeElapsed += Time.deltaTime;
                if (WaveTimeLeft <= 10 && !_nearWaveEnd)
                {
                    _nearWaveEnd = true;
                }

                // On timer expiry the bombs explode, spawning stops and the state moves to
                // WaitingOnEnemies; the outcome is judged after the crater spawn delay plus 0.1 s.
                if (_waveTimeElapsed >= WaveLengthTime)
                {

                    BombSpawner.Instance.ExplodeActiveBombs();
                    Debug.Log("EXPLODE!!!");
                    BombSpawner.Instance.StopActive();
                    CurrentWaveStatus = WaveStatus.WaitingOnEnemies;
                    this.DelayExec(CraterManager.Instance.CraterSpawnDelay + 0.1f, () =>
                    {
                        InstanceOnBombsExploded(BombSpawner.Instance.ActiveBombsRemaining);
                    });
                }
                else
                {
                    // Scrolls the bar texture from 0 to 0.5 over the wave: 30 s into a 60 s wave
                    // gives 30 / 60 / 2 = 0.25.
                    _explodeBarRenderer.material.mainTextureOffset = new Vector2(_waveTimeElapsed / WaveLengthTime / 2, 0);
                }

                // Once per wave, at 3 seconds left, the bombs blink and the warning loop starts;
                // EndWave stops the loop.
                if (!_warningStarted && WaveTimeLeft <= 3f)
                {
                    _warningStarted = true;
                    BombSpawner.Instance.StartBlink();
                    AudioManager.Instance.PlayEffect(_3sLoop, Vector3.zero, true);
                }

                break;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        FunnyCommanderLinesConfig.Instance.Reset();
    }
    
    /// <summary>
    /// Relies on _specialEventIndex from CheckStartSpecialWaveStuff and on the event's position
    /// holder for the crater, sound and explosion effect.
    /// </summary>
    public void SpecialWaveExplosionTrigger()
    {
        CraterManager.Instance.CreateSpecialDestructibleCrater(_specialEventIndex);
        var def = _specialDestructibleEvents[_specialEventIndex];
        AudioManager.Instance.PlayEffect(_specialDestructibleExplosionSound, def.SpawnedObjectPositionHolder.position);
        ParticleManager.Instance.PlayEffectOnPlanetYUp(THResources.Effects.FXExplosionBomb.Load().GetComponent<ParticleSystem>(), def.SpawnedObjectPositionHolder.position);
    }

    /// <summary>
    /// Closes the current event by hiding its animation, optionally placing the chosen commander
    /// ship at newCommanderShipStartPathPos with speed 0, and releasing the camera; StartType then
    /// decides between the end screen and starting the wave.
    /// </summary>
    public void SpecialWaveFinished(float newCommanderShipStartPathPos)
    {
        var def = _specialDestructibleEvents[_specialEventIndex];

        SpecialDestructibleAnimationEvents.Mapping[_specialEventIndex].SetActive(false);
        if (def.CommanderShipToUseAfterEvent >= 0)
        {
            var go = CommanderShip.Mapping[def.CommanderShipToUseAfterEvent];
            go.SetActive(true);

            var pathMover = go.GetComponent<MoveAlongPathWithSpeed>();
            pathMover.speed = 0;
            pathMover.distance = newCommanderShipStartPathPos;
        }

        CameraAbovePlayer.Instance.OverrideViewTarget(null);

        if (def.StartType == SpecialDestructionSettings.Location.BeforeWaveEnd)
        {
            PhysicsPlayer.Instance.BlockInput = false;
            ShowWaveEndScreen();
        }
        else
        {
            PhysicsPlayer.Instance.BlockInput = false;
            if (CommanderShip.Instance != null && CommanderShip.Instance.gameObject.activeSelf)
                CommanderShip.Instance.StartWave(CurrentWave != 0);
            else
            {
                // Without a ship, the worm boss coroutine and the warmup start here; no other
                // method in this class starts DoWormBoss.
                if (_currentWaveType == WaveType.WormBoss)
                    StartCoroutine(DoWormBoss());
                StartWaves();
            }
        }
    }

    public void StartWaves()
    {
        // Enters warmup and plays the start sound; BombStartTriggered then reloads the countdown
        // and sets the same state again.
        CurrentWaveStatus = WaveStatus.WarmupBeforeWaveStart;
        AudioManager.Instance.PlayEffect(_waveStartSound, Player.Instance.transform.position);
        BombStartTriggered();
    }

    public void SetIntroState()
    {
        CurrentWaveStatus = WaveStatus.Intro;
    }

    /// <summary>
    /// Not called within this class; PerkManager's AfterPerkSelection event returns control to
    /// InstanceOnAfterPerkSelection.
    /// </summary>
    public void ShowPerkSelect()
    {
        CurrentWaveStatus = WaveStatus.SelectingPerk;
        PerkManager.Instance.DoPerkSelection();
        PhysicsPlayer.Instance.BlockInput = true;
    }

    public void SetSpecialWaveDestructiblePosition(int index, Vector3 placedStructurePosition)
    {
        // Creates a new holder transform on each call, replacing any earlier reference stored for
        // that index.
        var t = new GameObject("special event position " + index).transform;
        t.position = placedStructurePosition;
        _specialDestructibleEvents[index].SpawnedObjectPositionHolder = t;
    }

    public void SpecialBombSpawn(Transform[] bombSpawnPositions)
    {
        WaveIntro.Instance.Show();
    }
    
    public bool SpecialDestructibleEventNeedsDestroyable(int index)
    {
    	return !_specialDestructibleEvents[index].NoDestruction;
    }

    public void SpecialWormAppear()
    {
        // Destroys the environment at the current event's holder position, so, like
        // SpecialWaveExplosionTrigger, it needs an active event index.
        var def = _specialDestructibleEvents[_specialEventIndex];
	    CraterManager.Instance.DestroyEnvironment(def.SpawnedObjectPositionHolder.position);
    }
    
    protected virtual void OnWaveEnd(int wave)
    {
        // Copies the delegate first, so a listener unsubscribing between the null check and the
        // call cannot leave it null.
        Action<int> handler = WaveEnd;
        if (handler != null) handler(wave);
    }

    protected virtual void OnWaveWarmup(int wave)
    {
        Action<int> handler = WaveWarmup;
        if (handler != null) handler(wave);
    }
    
    private IEnumerator DoEnemyIntroduction(Action onComplete)
    {
        // The row is chosen by wave number; InstanceOnLastBombLaunched checks that the wave lies
        // within the sheet before starting this.
        var row = GSEnemyIntroduction.Instance.Rows[CurrentWave];
        // An EnemyType that is not a GSEnemies.rowIds name skips the introduction and continues
        // the wave at once.
        if (!Enum.IsDefined(typeof(GSEnemies.rowIds), row.EnemyType))
        {
            if (onComplete != null)
                onComplete();
            yield break;

        }
        var enemyType = (GSEnemies.rowIds)Enum.Parse(typeof(GSEnemies.rowIds), row.EnemyType);

        // Each SpawnCount entry is a group: all its enemies are spawned, then the code polls every
        // 0.2 s until the group is dead or the wave leaves its running states.
        for (var i = 0; i < row.SpawnCount.Count; i++)
        {
            var amount = row.SpawnCount[i];
            var enemies = new List<EnemyBase>(amount);
            
            for (int j = 0; j < amount; j++)
            {
                // Yields each spawn routine in turn and collects the spawned enemy through the
                // callback.
                yield return EnemySpawn.Instance.SpawnEnemyOfType(enemyType, true, (enemy) => enemies.Add(enemy));
            }

            while (CurrentWaveStatus == WaveStatus.WarmupBeforeWaveStart || CurrentWaveStatus == WaveStatus.Starting || CurrentWaveStatus == WaveStatus.Active)
            {
                yield return new WaitForSeconds(0.2f);

                bool anyEnemyAlive = false;
                for (int j = 0; j < enemies.Count; j++)
                {
                    if(!enemies[j].IsDead)
                        anyEnemyAlive = true;
                }

                if (!anyEnemyAlive)
                    break;
            }
        }
        
        
        // Also runs when the loop stopped because the wave left its running states.
        if(onComplete != null)
            onComplete();
    }

    private void InstanceOnLastBombLaunched()
    {
        // Unsubscribes first, so this runs once for each subscription made in the warmup.
        BombSpawner.Instance.LastBombLaunched -= InstanceOnLastBombLaunched;
        if (!EnemySpawn.Instance.Active)
        {
            
            // The wave stored in PlayerPrefs persists across runs, so each introduction plays
            // once: with 3 stored, wave 3 skips it and wave 4 plays it and stores 4. The value is
            // saved when the introduction starts, not when it ends.
            if (CurrentWave < GSEnemyIntroduction.Instance.Rows.Count && GSEnemyIntroduction.Instance.Rows[CurrentWave].SpawnCount.Count > 0
                    && CurrentWave > PlayerPrefs.GetInt("EnemyIntroductionWave", 0))
            {
            
                StartCoroutine(DoEnemyIntroduction(()=>
                {
                        EnemySpawn.Instance.SetSpawnValues(CurrentWaveSettings);
                        EnemySpawn.Instance.SetActive(true);
                    }));
                PlayerPrefs.SetInt("EnemyIntroductionWave", CurrentWave);
            }
            else
            {
                EnemySpawn.Instance.SetSpawnValues(CurrentWaveSettings);
                EnemySpawn.Instance.SetActive(true);
            }
        }
    }

    private bool CheckStartSpecialWaveStuff(SpecialDestructionSettings.Location startType)
    {
        // Cleared first, so a failed check leaves no stale event index.
        _specialEventIndex = -1;
        // Only the first event for this wave counts; if its StartType differs, no event plays at
        // this point.
        var specialEventIndex = _specialDestructibleEvents.FindIndex(o => o.Wave == CurrentWave);
        if (specialEventIndex >= 0 && _specialDestructibleEvents[specialEventIndex].StartType == startType)
        {
            if (CurrentWave == 0)
            {
                // Wave 0 asks the player to look left; the RotatePlanet branch of Update waits for
                // LookIndicator.Looked.
                LookIndicator.Instance.ShowIndicator(LookIndicator.LookType.Left);
            }
            PhysicsPlayer.Instance.BlockInput = true;
            _specialEventIndex = specialEventIndex;
            var def = _specialDestructibleEvents[specialEventIndex];
            CurrentWaveStatus = WaveStatus.WaveEndSpecialRotatePlanet;
            if (!def.NoDestruction)
            {
                if (_waveSpecialLookAt == null)
                    _waveSpecialLookAt = new GameObject("WaveSpecialLookAt").transform;
                _waveSpecialLookAt.position = def.SpawnedObjectPositionHolder.position;
                // Placed at the spawned object and facing the origin, using the player's right
                // vector as up.
                _waveSpecialLookAt.LookAt(Vector3.zero, PhysicsPlayer.Instance.transform.right);
                // The offsets swing the target around the origin in degrees, first about its up
                // axis and then about the right axis read before the first rotation.
                if (def.XOffset != 0 || def.YOffset != 0)
                {
                    var up = _waveSpecialLookAt.up;
                    var right = _waveSpecialLookAt.right;
                    _waveSpecialLookAt.RotateAround(Vector3.zero, up, def.XOffset);
                    _waveSpecialLookAt.RotateAround(Vector3.zero, right, def.YOffset);
                }
                CameraAbovePlayer.Instance.OverrideViewTarget(_waveSpecialLookAt);
            }
            
            // Sends any visible commander ship behind the planet; Update waits for BehindPlanet
            // before starting the animation.
            if (CommanderShip.Instance != null && CommanderShip.Instance.gameObject.activeSelf)
                CommanderShip.Instance.FlyBehindPlanet();
            return true;
        }
        return false;
    }

    private void ShowWaveEndScreen()
    {
        // Set at once, so WaveEndSpecials stops calling this.
        CurrentWaveStatus = WaveStatus.WaveEndScreen;
        // Waits until nothing on layer mask 2048 (layer 11 only) lies within 8 units of the
        // player's point on the planet surface and the player is not in the air.
        this.DelayUntil(()=> !Physics.CheckSphere(PhysicsPlayer.Instance.transform.position.normalized * PlanetMarker.Radius, 8, 2048) && !PhysicsPlayer.Instance.InAir,() =>
        {
            // While the player is falling into a crater the screen is not shown, and the state
            // stays WaveEndScreen.
            if (PhysicsPlayer.Instance.IsFallingInCrater)
                return;
            PauseManager.Instance.AllowPause = false;
            // SetUpdate(true) keeps the zoom running regardless of Time.timeScale, which drops to
            // _menuTimeScale one second later.
            _cameraParent.DOLocalMove(new Vector3(0, 0, -_menuCamDistance), _menuCamZoomTime).SetEase(Ease.InOutCubic).SetUpdate(true);

            OnWaveEnd(CurrentWave);
            PhysicsPlayer.Instance.BlockInput = true;
            AmmoBar.Instance.ForceVisibility(false);
            this.DelayExec(1f, () => PauseManager.Instance.OverrideTimeScale(_menuTimeScale));
            WaveEndScreen.Instance.Show();
        },0.1f);
    }
    
    private void InstanceOnAfterPerkSelection()
    {
        AmmoBar.Instance.ForceVisibility(true);
        
        PauseManager.Instance.AllowPause = true;
        // Input stays blocked after the choice; warmup unblocks it at 3 seconds left, and some
        // wave types unblock it earlier.
        PhysicsPlayer.Instance.BlockInput = true;
        PauseManager.Instance.OverrideTimeScale(1);
        // Only the perk flow started by ShowPerkSelect leads to the next wave; in any other state
        // the handler only restores pausing and the time scale.
        if (CurrentWaveStatus == WaveStatus.SelectingPerk)
        {
            _cameraParent.DOLocalMove(Vector3.zero, _menuCamZoomTime).SetEase(Ease.InOutCubic);
            StartNextWave();
        }
    }
    
    private void StartNextWave()
    {
        // The counter starts at -1, so the first call selects wave 0; CurrentWaveSettings then
        // reads that row.
        _currentWave = CurrentWave + 1;
		
        // Enum.Parse throws if the sheet's WaveType string is not a WaveType name.
        _currentWaveType = (WaveType) Enum.Parse(typeof (WaveType), CurrentWaveSettings.WaveType);

        switch (_currentWaveType)
        {
            case WaveType.WormBoss:
                // Worm waves start through a BeforeWaveStart event; SpecialWaveFinished then
                // starts DoWormBoss and the warmup.
                CheckStartSpecialWaveStuff(SpecialDestructionSettings.Location.BeforeWaveStart);
                AudioManager.Instance.SetBossOverride(true);
                break;
            case WaveType.Bombs:
                // Bomb waves without such an event hand the start to the commander ship.
                if (!CheckStartSpecialWaveStuff(SpecialDestructionSettings.Location.BeforeWaveStart))
                    CommanderShip.Instance.StartWave(true);
                break;
            case WaveType.JetpackTwins:
                WaveIntro.Instance.Show();
                PhysicsPlayer.Instance.BlockInput = false;
                // The boss coroutine and the warmup start together; the coroutine waits 3 seconds
                // before its first spawn.
                StartCoroutine(DoJetpackBossWave());
                StartWaves();
                AudioManager.Instance.SetBossOverride(true);
                break;
            case WaveType.WalkingBomb:
                StartWaves();
                // Spawned at the point opposite the player through the origin; killing it ends the
                // wave as a defusal, but EndWave gives BossPoints because the type is not Bombs.
                var enemy = EnemySpawn.Instance.SpawnEnemyManually(PhysicsPlayer.Instance.transform.position * -1, _walkingBombPrefab);
                enemy.KilledByDamage += WalkingBombOnKilledByDamage;
                PhysicsPlayer.Instance.BlockInput = false;
                AudioManager.Instance.SetBossOverride(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private IEnumerator DoWormBoss()
    {
        yield return new WaitForSeconds(3);
        EnemyBase bossWorm = null;
        // Waits for the spawn routine to finish, so bossWorm has been assigned by the callback.
        yield return EnemySpawn.Instance.SpawnEnemyOfType(GSEnemies.rowIds.Worm, true, (enemy) => bossWorm = enemy);
        
        // The wave ends once the worm is no longer active and enabled, unless the run is already
        // over.
        while (bossWorm.isActiveAndEnabled)
        {
            yield return null;
        }
        
        if (CurrentWaveStatus != WaveStatus.GameOver)
            EndWave();
    }
    
    private IEnumerator DoJetpackBossWave()
    {
        yield return new WaitForSeconds(3);
        EnemyBase firstEnemy = null;
        yield return EnemySpawn.Instance.SpawnEnemyOfType(GSEnemies.rowIds.JetpackBoss, true, (enemy) => firstEnemy = enemy);
        
        // With the default 0.5, a boss at 400 of 1000 health (0.4) triggers the second spawn.
        while (firstEnemy.Health/ firstEnemy.InitialHealth > _spawnSecondJetpackTwinAt)
        {
            yield return null;
        }
        EnemyBase secondEnemy = null;
        yield return EnemySpawn.Instance.SpawnEnemyOfType(GSEnemies.rowIds.JetpackBoss, true, (enemy) => secondEnemy = enemy);

        // Both bosses must be inactive before the wave can end.
        while (firstEnemy.isActiveAndEnabled || secondEnemy.isActiveAndEnabled)
        {
            yield return null;
        }

        if (CurrentWaveStatus != WaveStatus.GameOver)
            EndWave();
    }

    private void WalkingBombOnKilledByDamage(EnemyBase enemyBase)
    {
        // One-shot: removes itself before ending the wave as a defusal.
        enemyBase.KilledByDamage -= WalkingBombOnKilledByDamage;
        InstanceOnAllBombsDefused();
    }

    private void BombStartTriggered()
    {
        // Reloads the full countdown, so WaveWarmup fires _timeBetweenWaves minus 3 seconds later.
        _waitingTimeLeft = _timeBetweenWaves;
        CurrentWaveStatus = WaveStatus.WarmupBeforeWaveStart;
    }

    private void InstanceOnDied()
    {
        // Enemies are beamed out before the game-over flow starts.
        EnemySpawn.Instance.BeamOutKillAllEnemies();
        GameOver();
    }

    private void GameOver()
    {
        // Returns early if either end screen is already showing, so a repeated death or explosion
        // call does nothing.
        if (GameOverScreen.Instance.IsVisible || HighscoreEnterName.Instance.IsVisible)
            return;

        PauseManager.Instance.AllowPause = false;
        // A score above the lowest stored highscore gets name entry two seconds later; any other
        // score gets the game-over screen.
        if (_totalScoreTime > HighscoreManager.LowestHighscore)
        {
            this.DelayExec(2f, () => HighscoreEnterName.Instance.Show());
        }
        else
        {
            this.DelayExec(2f, () => GameOverScreen.Instance.Show());
        }

        _cameraParent.DOLocalMove(new Vector3(0, 0, -_menuCamDistance), _menuCamZoomTime).SetEase(Ease.InOutCubic).SetUpdate(true);

        AmmoBar.Instance.ForceVisibility(false);
        CurrentWaveStatus = WaveStatus.GameOver;
    }

    private void InstanceOnAllBombsDefused()
    {
        // This flag makes EndWave add the defuse bonus on bomb waves.
        _bombsDefused = true;
        EndWave();
    }

    private void InstanceOnBombsExploded(int explodedBombs)
    {
        // Exploded bombs earn no defuse bonus.
        _bombsDefused = false;
        _defuseBonusTime = 0;

        // At 50%, a destroyed area of 0.5 or more explodes the planet and ends the run; below that
        // the wave ends normally.
        if (CraterManager.Instance.DestroyedPlanetArea >= GameOverAfterDestroyedPercentage / 100f)
        {
            var go = new GameObject("PlanetExplosion");
            go.transform.position = Vector3.zero;
            ParticleManager.Instance.PlayEffect(THResources.Effects.FXExplosionPlanet.Load().GetComponent<ParticleSystem>(), Vector3.zero, Quaternion.identity, go.transform);
            foreach (var o in _disableOnPlanetExplode)
            {
                o.SetActive(false);
            }
            GameOver();
        }
        else
        {
            EndWave();
        }
    }

    private void EndWave()
    {
        if (_nearWaveEnd)
        {
            _nearWaveEnd = false;
        }

        // Boss waves add BossPoints; defused bomb waves add the time left times
        // _defusalScoreMultiplier; exploded waves add nothing here.
        if (CurrentIsBossWave)
        {
            _totalScoreTime += CurrentWaveSettings.BossPoints;
        }
        else if (_bombsDefused)
        {
            _defuseBonusTime = WaveTimeLeft * _defusalScoreMultiplier;
            _totalScoreTime += DefuseBonusTime;
        }

        if (_waveEndSound != null)
        {
            AudioManager.Instance.PlayEffect(_waveEndSound, Player.Instance.transform.position);
        }

        AudioManager.Instance.SetBossOverride(false);
        BombSpawner.Instance.StopActive();
        EnemySpawn.Instance.SetActive(false);
        MineSpawner.Instance.StopActive();
        _explodeBarRenderer.material.DOOffset(new Vector2(0,0), 3).SetUpdate(true);
        AudioManager.Instance.StopLoopingEffect(_3sLoop);
        // Gives leftover enemies _forceKillEnemyTime seconds before WaitingOnEnemies beams them
        // out.
        _waitingTimeLeft = _forceKillEnemyTime;
        CurrentWaveStatus = WaveStatus.WaitingOnEnemies;
        // The wave-0 spawn blocker lasts only until the first wave ends.
        if (_wave0NoBombSpawn != null)
            Destroy(_wave0NoBombSpawn);
    }

    private void AllEnemiesDead()
    {
        // If the player is dead, the state is not changed here.
        if (!PhysicsPlayer.Instance.IsDead)
        {
            WaveOutro.Instance.Show();
            // The after-wave delay blocks a second call from the per-frame WaitingOnEnemies check.
            // A game over or an earlier delay's wave end in the meantime keeps its state.
            CurrentWaveStatus = WaveStatus.AfterWaveDelay;
            this.DelayExec(_afterWaveEndDelay, () =>
            {
                // Advances only if nothing else changed the state during the delay.
                if (CurrentWaveStatus == WaveStatus.AfterWaveDelay)
                    CurrentWaveStatus = WaveStatus.WaveEndSpecials;
            });
        }
    }

    [Inspect]
    [Group("Debug")]
    private void DebugEndWaveBombExplode()
    {
        // On the next Active frame the timer counts as expired and the explosion path runs.
        _waveTimeElapsed = WaveLengthTime;
    }

    [Group("Debug")]
    [Inspect]
    private void DebugEndWaveBombDefuse()
    {
        // The i-- and the loop's i++ cancel out, so each pass reads the first active bomb, and the
        // loop runs while the list is not empty.
        for (int i = 0; i < BombSpawner.Instance.ActiveBombs.Count; i++)
        {
            var bomb = BombSpawner.Instance.ActiveBombs[i--];
            bomb.SetDestroy(false);
            BombSpawner.Instance.BombDefused(bomb);
        }
    }
}
