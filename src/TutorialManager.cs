/*
 * Drives the tutorial level. Start prepares the player, pathfinding grid and cutscenes, then waits
 * for loading to finish before triggering the intro. When the intro reports the ship's arrival,
 * the player and drone appear, and DoTutorial runs each queued waypoint in order before showing
 * the end screen after a real-time delay. Waypoints call back to unlock the jetpack, jump pads and
 * pickups, set respawn points and dialogs, and resume cutscenes. The static gates return true when
 * no manager exists, so nothing is restricted outside the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static THResources;
using THUtils;
using UnityEngine;

public class TutorialManager : Singleton<TutorialManager>
{
    [SerializeField] private List<TutorialWaypoint> _waypoints;
    [SerializeField] private float _endMenuDelay = 0.4f;
    [SerializeField] private Animator _introCutscene;
    [SerializeField] private Animator _outroCutscene;
    
    // dynamic
    private Queue<TutorialWaypoint> _waypointQueue;
    private bool _allowJetpack;
    private bool _allowJumppad;
    private Vector3 _respawnPosition;
    private Quaternion _respawnRotation;
    private Transform _waypointMarkerInstance;
    private bool _updateDroneContinuously;
    private Dialog _afterRespawnDialog;
    private bool _allowPickups;
    private bool _outroFinished;
    private bool _outroCutsceneTriggerReached;

    public static bool LevelIsTutorial => Instance != null;

    public static bool ShouldRechargeJetpack
    {
        get { return Instance == null || Instance._allowJetpack; }
    }

    public static bool PlayerCanUseJumppad
    {
        get { return Instance == null || Instance._allowJumppad; }
    }

    public static bool PlayerCanCollectPickup
    {
        get { return Instance == null || Instance._allowPickups; }
    }

    public bool OutroCutsceneTriggerReached
    {
        get { return _outroCutsceneTriggerReached; }
    }

    private void Start()
    {
        Singleton<AudioManager>.Instance.SetTutorial();
        LevelGenerationSetup.Generating = false;
        // The queue copies the inspector list, so DoTutorial can consume it while _waypoints stays
        // intact for GetNextWaypoint's fallback.
        _waypointQueue = new Queue<TutorialWaypoint>(_waypoints);
        Singleton<PhysicsPlayer>.Instance.EmptyJetpack();
        ScriptableSingleton<PathFindingManager>.Instance.InitializeAndClear();

        ScriptableSingleton<PathFindingManager>.Instance.BakeCollisionMaskIntoGrid(LayerMask.NameToLayer("CollisionObjects"), LayerMask.GetMask("CollisionObjects"), 3);
        ScriptableSingleton<PathFindingManager>.Instance.BakeCollisionMaskIntoGrid(LayerMask.NameToLayer("BossBombBlocker"), LayerMask.GetMask("BossBombBlocker"), 12);
        
        // The first respawn point is the player's starting pose; waypoints move it later.
        SetRespawnPosition();

        Singleton<JetpackBar>.Instance.SetVisibility(false);
        // Player and drone stay hidden until IntroSpaceshipArrived re-enables them.
        Singleton<PhysicsPlayer>.Instance.gameObject.SetActive(false);
        Singleton<PlayerDrone>.Instance.gameObject.SetActive(false);
        _introCutscene.transform.SetParent(Singleton<BombMarkerCanvas>.Instance.transform);
        _outroCutscene.transform.SetParent(Singleton<BombMarkerCanvas>.Instance.transform);

        // The intro starts only from this loading-finished event.
        Singleton<LoadingManager>.Instance.LoadingFinished += InstanceOnLoadingFinished;
        
        PlayerPrefs.SetInt("firstRunComplete", 1);
    }

    private void InstanceOnLoadingFinished()
    {
        _introCutscene.SetTrigger("Start");
    }

    public void RespawnPlayer(bool playParticleEffect, bool blockInputAfterRespawn, bool refillJetpack)
    {
        if (playParticleEffect)
        {
            SpawnTeleportParticle(Singleton<PhysicsPlayer>.Instance.transform.position);
        }
        
        Singleton<CameraAbovePlayer>.Instance.PauseCameraMovement(0.5f);

        // A respawn dialog that is not closed by code forces input blocking; OnRespawnPlayer
        // releases it once that dialog hides.
        if (_afterRespawnDialog && _afterRespawnDialog.CloseType != Dialog.DialogCloseType.Code)
        {
            blockInputAfterRespawn = true;
        }

        Singleton<PhysicsPlayer>.Instance.TeleportPlayer(_respawnPosition, _respawnRotation, blockInputAfterRespawn);

        if (refillJetpack)
        {
            Singleton<PhysicsPlayer>.Instance.RefillJetpackFuel();    
        }
    }

    public void SpawnTeleportParticle(Vector3 spawnPosition)
    {
        Singleton<ParticleManager>.Instance.PlayEffect(Effects.FXTeleportationPlayer.Load().GetComponent<ParticleSystem>(),
            spawnPosition,
            Singleton<PhysicsPlayer>.Instance.transform.rotation);
    }

    public void EnableJetpack()
    {
        _allowJetpack = true;
        if (_allowJetpack)
        {
            Singleton<PhysicsPlayer>.Instance.RefillJetpackFuel();    
        }
    }

    public void EnableJumppads()
    {
        _allowJumppad = true;
    }

    public TutorialWaypoint GetNextWaypoint()
    {
        // DoTutorial dequeues a waypoint before running it, so during a waypoint Peek returns the
        // one after it. Once the queue is empty, the last configured waypoint is returned, and
        // Last throws on an empty list.
        return _waypointQueue.Count > 0 ? _waypointQueue.Peek() : _waypoints.Last();
    }

    public void SetRespawnPosition()
    {
        _respawnPosition = Singleton<PhysicsPlayer>.Instance.transform.position;
        _respawnRotation = Singleton<PhysicsPlayer>.Instance.transform.rotation;
    }

    public void SetWaypointMarker(Transform target, bool hideMarker)
    {
        // With no target, the marker goes to the player's position.
        SetWaypointMarker(target, hideMarker, target != null ? target.position : Singleton<Player>.Instance.transform.position);
    }

    public void SetWaypointMarker(Transform target, bool hideMarker, Vector3 finalPosition)
    {
        if (target == null)
        {
            target = Singleton<Player>.Instance.transform;
        }

        Singleton<PlayerDrone>.Instance.OverrideTargetPoint(target);

        // When hidden, the marker is placed at Vector3.up instead of at the target; the drone has
        // already been pointed at the real target.
        if (hideMarker)
        {
            target = Singleton<PlanetMarker>.Instance.transform;
            finalPosition = Vector3.up;
        }

        // The marker effect is created once and reused on later calls.
        if (!_waypointMarkerInstance)
        {
            _waypointMarkerInstance = Effects.FXWayPoint.Instantiate().transform;    
        }

        _waypointMarkerInstance.position = finalPosition;
        // Orientation follows the direction from world origin to finalPosition, then is turned 90°
        // about X.
        _waypointMarkerInstance.rotation = Quaternion.LookRotation(finalPosition) * Quaternion.Euler(90, 0, 0);
    }

    public void OnRespawnPlayer()
    {
        if (_afterRespawnDialog)
        {
            _afterRespawnDialog.gameObject.SetActive(true);
            if (_afterRespawnDialog.CloseType != Dialog.DialogCloseType.Code)
            {
                // Input is released only when that dialog deactivates, pairing with the forced
                // block in RespawnPlayer.
                this.DelayUntil(() => _afterRespawnDialog.gameObject.activeInHierarchy == false, () =>
                {
                    Singleton<PhysicsPlayer>.Instance.BlockInput = false;
                });
            }
        }
    }

    public void AllowPickups()
    {
        _allowPickups = true;
    }

    public void SetRespawnDialog(Dialog dialog)
    {
        _afterRespawnDialog = dialog;
    }

    public void IntroSpaceshipArrived()
    {
        // Freezes the intro animator until IntroWelcomeDialogClosed sets its speed back to 1.
        _introCutscene.speed = 0;
        SpawnTeleportParticle(Singleton<PhysicsPlayer>.Instance.transform.position);
        Singleton<PhysicsPlayer>.Instance.gameObject.SetActive(true);
        Singleton<PlayerDrone>.Instance.gameObject.SetActive(true);
        StartCoroutine(DoTutorial());
    }

    public void IntroWelcomeDialogClosed()
    {
        _introCutscene.speed = 1;
    }

    public void BeamOutPlayer()
    {
        SpawnTeleportParticle(Singleton<PhysicsPlayer>.Instance.transform.position);
        Singleton<PhysicsPlayer>.Instance.gameObject.SetActive(false);
        Singleton<PlayerDrone>.Instance.gameObject.SetActive(false);
    }

    private IEnumerator DoTutorial()
    {
        while (_waypointQueue.Count > 0)
        {
            var waypoint = _waypointQueue.Dequeue();
            // Each waypoint's coroutine must finish before the next one is dequeued.
            yield return waypoint.DoWaypoint();
        }

        // Real-time wait, so the delay still elapses when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(_endMenuDelay);

        Singleton<TutorialEndScreen>.Instance.Show();
    }

    public void OutroTriggerReached()
    {
        // Set once and never cleared; EndCustsceneWaypoint polls it. The outro stays frozen until
        // LastDialogClosed restores its speed.
        _outroCutsceneTriggerReached = true;
        _outroCutscene.speed = 0;
    }

    public void StartEndCutscene()
    {
        _outroCutscene.SetTrigger("Start");        
    }

    public void LastDialogClosed()
    {
        _outroCutscene.speed = 1;
    }
}
