/*
 * A pooled bomb flies along a Bezier path that is built for each flight, lands, and then waits to
 * be defused or blown up. While it is on the ground, each Update places an edge marker on the
 * marker canvas. It also adds defuse time while the player stays inside the defuse trigger. Three
 * effects fire at quarter steps of that time, and at full time the bomb calls SetDestroy(false)
 * and tells the spawner. LandAnim adds a pathfinding blocker at the landing point, and SetDestroy
 * later schedules its stored removal request. OnEnable resets the defuse state so a bomb taken
 * from the pool starts fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TypeSafe;
using THUtils;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using WhiteCat.Paths;
using PathologicalGames;

#pragma warning disable 0649

public class Bomb : MonoBehaviour {
    /// <summary>
    /// Seconds of defuse presence needed, with presence scaled by DefuseSpeed; Update also splits
    /// it into four equal steps for the defuse effects.
    /// </summary>
    [SerializeField]
    private float _defuseTime;
    [SerializeField]
    private float _explosionUpModifier;
    [SerializeField]
    private AudioClip _explodeSound;
    [SerializeField]
    private AudioClip _defuseSound;
    [SerializeField]
    private AudioClip _defuseProgressSound;
    [SerializeField]
    private Animator _explosionWarnAnimator;
    [SerializeField]
    private Transform _markerImagePrefab;
    /// <summary>
    /// Passed to the animator's "type" integer in Awake.
    /// </summary>
    [SerializeField]
    private int _bombType;
    /// <summary>
    /// Switched through BombPartsFlyDeactivate.SetFlying when the flight starts, and switched back
    /// after landing or at the next wave start.
    /// </summary>
    [SerializeField]
    private GameObject[] _bombSpecificPartsToDeactivateWhileFlying;
    [SerializeField]
    private AudioClip _landingSound;

    /// <summary>
    /// Reset to zero in OnEnable and grows only while the player is inside and alive.
    /// </summary>
    private float _defuseTimeElapsed;
    /// <summary>
    /// Set by TriggerEnter and cleared only by PlayerExitInternal.
    /// </summary>
    private bool _playerInMe;
    private RectTransform _markerImage;
    private BombPartsFlyDeactivate _bombPartsFlyDeactivate;
    /// <summary>
    /// True from the start of the flight until landing; Update returns early while it is set, so
    /// there is no marker and no defuse progress in flight.
    /// </summary>
    private bool _flying;
    /// <summary>
    /// Undo request for the blocker that LandAnim adds at the landing point; SetDestroy schedules
    /// it.
    /// </summary>
    private BlockerRequest _removeBlockerRequest;
    private BombBase _bombBase;
    /// <summary>
    /// Latch so FlashWarning fires only once for each spawn; OnEnable clears it.
    /// </summary>
    private bool _warningStarted;
    private ParticleSystem _landingParticlePrefab;

    [SerializeField]
    private float _explosionRadius = 15f;

    [SerializeField]
    private float _explosionForce = 10f;

    [SerializeField]
    private int _explosionDamage = 1;

    /// <summary>
    /// Added to PlanetMarker.Radius and scaled by 10 to get the marker's minimum ring radius on the
    /// canvas.
    /// </summary>
    [SerializeField]
    private float _markerPlanetDistance = 30f;

    /// <summary>
    /// Static buffer shared by every bomb for OverlapSphereNonAlloc; hits beyond 100 colliders are
    /// not returned.
    /// </summary>
    private static Collider[] _explosionColliders = new Collider[100];

    /// <summary>
    /// Raised by OnBombLanded as the last step of LandAnim.
    /// </summary>
    public event Action<Bomb> BombLanded;
    
    private void Awake() {
        _bombBase = GetComponentInChildren<BombBase>();

        // Routes trigger events from the defuse collider, which sits on a child BombBase, to
        // TriggerEnter and TriggerExit.
        EventForwarder eventForwarder = EventForwarder.Get( _bombBase.DefuseCollider );

        eventForwarder.onTriggerEnter += TriggerEnter;
        eventForwarder.onTriggerExit += TriggerExit;

        _bombBase.BombAnimator.SetInteger( "type", _bombType );

        _bombPartsFlyDeactivate = GetComponentInChildren<BombPartsFlyDeactivate>();

        _landingParticlePrefab = THResources.Effects.FXBombSpawn.Load().GetComponent<ParticleSystem>(); 
    }

    private void Update() {
        if ( _flying ) {
            return;
        }

        // The bomb position is projected onto the canvas plane through the world origin, turned
        // into canvas space and pushed out to the ring radius; with Radius 10 and distance 30,
        // that is (10+30)*10 = 400.
        Vector3 localMarkerPoint = Vector3.ProjectOnPlane( transform.position, BombMarkerCanvas.Instance.transform.forward );
        localMarkerPoint = BombMarkerCanvas.Instance.transform.InverseTransformPoint( localMarkerPoint );
        localMarkerPoint = localMarkerPoint.normalized * ( PlanetMarker.Radius + _markerPlanetDistance ) * 10f;

        Plane markerPlane = new Plane( BombMarkerCanvas.Instance.transform.forward, Vector3.zero );
        // This ray runs from the camera through the light end marker and meets the canvas plane.
        Ray lightRay = new Ray( Camera.main.transform.position, _bombBase.LightEndMarker.position - Camera.main.transform.position );
        Debug.DrawRay( Camera.main.transform.position, ( _bombBase.LightEndMarker.position - Camera.main.transform.position ) );

        float distance = 0f;
        markerPlane.Raycast( lightRay, out distance );
        Vector3 lightMarkerPoint = lightRay.GetPoint( distance );
        lightMarkerPoint = BombMarkerCanvas.Instance.transform.InverseTransformPoint( lightMarkerPoint );

        // The marker takes the farther of the two points, so it sits on the ring unless the light
        // point lies beyond it.
        bool markerHit = lightMarkerPoint.sqrMagnitude > localMarkerPoint.sqrMagnitude;

        if ( markerHit ) {
            localMarkerPoint = lightMarkerPoint;
        }

        // Signed distance of the bomb from the canvas plane; at -60 or below, the marker is
        // returned to the pool.
        float planeBehindPlayerCheck = markerPlane.GetDistanceToPoint( transform.position );

        if ( planeBehindPlayerCheck > -60f ) {
            if ( _markerImage == null ) {
                // The marker is spawned lazily from the Objects pool under the spawner's marker
                // parent.
                _markerImage = ( RectTransform ) PoolManager.Objects.Spawn( _markerImagePrefab, BombSpawner.Instance.BombMarkerParent );
                _markerImage.localScale = Vector3.one;
            }

            float min = ( PlanetMarker.Radius + _markerPlanetDistance ) * 10f;

            // fade the marker if closer to the planet
            float crossFadeValue = 1f - ( localMarkerPoint.magnitude - min ) / 500;
            // Alpha is 1 - (distance beyond ring)/500 and is applied at once with duration 0: at
            // the ring it is 1, at 250 beyond it is 0.5, and at 500 beyond it is 0.
            _markerImage.GetComponent<Image>().CrossFadeAlpha( crossFadeValue, 0f, false );


            _markerImage.anchoredPosition3D = localMarkerPoint;
            // Turns the marker's local up away from the canvas centre: a point on +x gives atan2 =
            // 0, so the rotation is -90°.
            _markerImage.localEulerAngles = new Vector3( 0f, 0f, Mathf.Atan2( localMarkerPoint.y, localMarkerPoint.x ) * Mathf.Rad2Deg - 90f );
        } else {
            if ( _markerImage != null ) {
                PoolManager.Objects.Despawn( _markerImage );
                _markerImage = null;
            }
        }

        if ( _playerInMe ) {
            // A dead player counts as leaving, so progress stops and the drone is told to stop.
            if ( Singleton<PhysicsPlayer>.Instance.IsDead ) {
                PlayerExitInternal();
            } else {
                _defuseTimeElapsed += Time.deltaTime * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefuseSpeed;

                if ( !_bombBase.DefuseParticle.isPlaying ) {
                    _bombBase.DefuseParticle.Play();
                }
            }
        } else {
            _bombBase.DefuseParticle.Stop();
        }

        // When 5 seconds or less remain in the wave, the bar flashes once for this spawn.
        if ( Singleton<WaveManager>.Instance && Singleton<WaveManager>.Instance.WaveTimeLeft <= 5f && !_warningStarted ) {
            _warningStarted = true;

            _bombBase.DefuseBar.FlashWarning();
        }

        _bombBase.DefuseBar.FillAmount = _defuseTimeElapsed / _defuseTime;

        // The effects fire at 25%, 50% and 75%. The else-if chain applies at most one per frame,
        // so if progress jumps past 50% in one frame, effect 0 fires now and effect 1 on the next
        // frame.
        float stepDefuseTime = _defuseTime / 4f;

        if ( _defuseTimeElapsed > stepDefuseTime && _bombBase.DefuseEffects[ 0 ].Done == false ) {
            ApplyDefuseEffects( 0 );
        } else if ( _defuseTimeElapsed > stepDefuseTime * 2 && _bombBase.DefuseEffects[ 1 ].Done == false ) {
            ApplyDefuseEffects( 1 );
        } else if ( _defuseTimeElapsed > stepDefuseTime * 3 && _bombBase.DefuseEffects[ 2 ].Done == false ) {
            ApplyDefuseEffects( 2 );
        }

        // Full progress despawns the bomb without an explosion and reports the defuse to the
        // spawner.
        if ( _defuseTimeElapsed >= _defuseTime ) {

            SetDestroy( false );

            BombSpawner.Instance.BombDefused( this );
        }
    }


    /// <summary>
    /// Runs on each spawn from the pool: it scales the defuse area to DefuseRadius and re-shows the
    /// effect objects. It also clears progress, resets the animator, swaps the bar material when
    /// the radius is above 1, and subscribes to WaveStart.
    /// </summary>
    public void OnEnable() {
        _bombBase.DefuseParent.localScale = THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefuseRadius.ToVector3();

        for ( int i = 0; i < _bombBase.DefuseEffects.Length; i++ ) {
            _bombBase.DefuseEffects[ i ].Done = false;

            if ( _bombBase.DefuseEffects[ i ].Deactivate != null ) {
                _bombBase.DefuseEffects[ i ].Deactivate.SetActive( true );
            }
        }

        _defuseTimeElapsed = 0f;

        _bombBase.BombAnimator.SetTrigger( "reset" );

        if ( THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefuseRadius > 1f ) {
            _bombBase.DefuseBar.SetMaterial( PerkBaseSingleton<BiggerDefuseRadius>.Instance.CircularBarMaterial );
        }

        _warningStarted = false;

        if ( Singleton<WaveManager>.Instance ) {
            Singleton<WaveManager>.Instance.WaveStart += InstanceOnWaveStart;
        }
    }

    /// <summary>
    /// A one-shot handler that unsubscribes itself first. It restores the parts only if the bomb is
    /// not in flight, because LandAnim handles them after landing.
    /// </summary>
    void InstanceOnWaveStart( int i ) {
        if ( Singleton<WaveManager>.Instance ) {
            Singleton<WaveManager>.Instance.WaveStart -= InstanceOnWaveStart;
        }

        if ( !_flying ) {
            _bombPartsFlyDeactivate.SetFlying( false, _bombSpecificPartsToDeactivateWhileFlying );
        }
    }

    /// <summary>
    /// Unsubscribes, stops the looping defuse sound and clears the player state, so a despawned
    /// bomb leaves no defuse running.
    /// </summary>
    public void OnDisable() {
        if ( Singleton<WaveManager>.Instance ) {
            Singleton<WaveManager>.Instance.WaveStart -= InstanceOnWaveStart;
        }

        if ( AudioManager.Instance != null ) {
            AudioManager.Instance.StopLoopingEffect( _defuseProgressSound, 0.2f );
        }

        PlayerExitInternal();
    }

    public void StartLandAnim( Transform start, Vector3 end ) {
        StartCoroutine( LandAnim( start, end ) );
    }

    /// <summary>
    /// Reserves the crater and adds the blocker, then builds a temporary path object and moves the
    /// bomb along it. After arrival it runs the landing steps and raises BombLanded.
    /// </summary>
    IEnumerator LandAnim( Transform start, Vector3 end ) {
        CraterManager.Instance.PrepareCrater( end );

        BlockerRequest request = new BlockerRequest( end, 8f, 512, BlockerRequest.Operation.Add );
        PathFindingManager.Instance.ScheduleRequest( request );

        _removeBlockerRequest = request.GetRemoveRequest();

        _bombBase.FlyingParticlesHolder.gameObject.SetActive( true );

        _bombPartsFlyDeactivate.SetFlying( true, _bombSpecificPartsToDeactivateWhileFlying );

        ParticleSystem flyingParticle = ParticleManager.Instance.PlayEffect( _bombBase.FlyingParticles, _bombBase.FlyingParticlesHolder.position, Quaternion.identity );
        flyingParticle.transform.SetParent( _bombBase.FlyingParticlesHolder );
        flyingParticle.transform.localScale = 1f.ToVector3();
        flyingParticle.transform.localRotation = Quaternion.identity;

        flyingParticle.Play();

        _flying = true;

        Vector3 bombFlyThrough = BombFlyThroughPoint.Instance.transform.position;

        Vector3 startPosition = start.position;

        var go = new GameObject( "BombPath" );

        var path = go.AddComponent<BezierPath>();
        var rotationKeyframeList = go.AddComponent<RotationKeyframeList>();

        rotationKeyframeList.orientation = RotationOrientation.Tangent;
        rotationKeyframeList.space = RotationSpace.World;

        int flySpeed = 200;
        int tangentDistance = 100;
        // Each node tangent is 100 units long; the first one leaves along the start transform's
        // forward.
        Vector3 tangent1forward = start.forward * tangentDistance;

        int nodeIndex = 0;
        path.InsertNode( nodeIndex++, startPosition, tangent1forward, -tangent1forward, false, Space.Self );

        Vector3 startPointOnFlythroughPlane = startPosition.ProjectPointOnPlane( BombFlyThroughPoint.Instance.transform.forward, bombFlyThrough );
        Vector3 endPointOnFlythroughPlane = end.ProjectPointOnPlane( BombFlyThroughPoint.Instance.transform.forward, bombFlyThrough );
        // This plane passes through the origin with normal (start projection - fly-through point).
        // When the end projection is on its positive side, an extra node goes in before the
        // fly-through point.
        Plane bombFlyThroughCheckEndPlane = new Plane( startPointOnFlythroughPlane - bombFlyThrough, Vector3.zero );

        Vector3 tangentBombFlyThrough;

        if ( bombFlyThroughCheckEndPlane.GetSide( endPointOnFlythroughPlane ) ) {

            // Midpoint of start and fly-through, pushed out to radius 150.
            Vector3 middle1 = ( ( startPosition + bombFlyThrough ) / 2f ).normalized * 150f;
            Vector3 tangent1 = ( bombFlyThrough - startPosition ).normalized * tangentDistance;
            path.InsertNode( nodeIndex++, middle1, tangent1, -tangent1, false, Space.World );

            var upDownPlane = new Plane( CameraAbovePlayer.Instance.transform.up, Vector3.zero );
            Debug.DrawLine( Vector3.zero, CameraAbovePlayer.Instance.transform.up * 100f, Color.blue, 5f );

            // The fly-through tangent points along camera up or down, depending on the side of the
            // camera's up plane the end is on.
            if ( upDownPlane.GetSide( end ) ) {
                tangentBombFlyThrough = CameraAbovePlayer.Instance.transform.up * tangentDistance;
            } else {
                tangentBombFlyThrough = -CameraAbovePlayer.Instance.transform.up * tangentDistance;
            }
        } else {
            // Otherwise the path keeps heading from the start projection through the fly-through
            // point.
            tangentBombFlyThrough = ( bombFlyThrough - startPointOnFlythroughPlane ).normalized * tangentDistance;
        }

        path.InsertNode( nodeIndex++, bombFlyThrough, tangentBombFlyThrough, -tangentBombFlyThrough, false, Space.Self );

        startPosition = bombFlyThrough;

        // Middle plane: startPosition = middle flight position
        Plane p = new Plane( startPosition, Vector3.zero );
        float distanceToPoint = p.GetDistanceToPoint( end );

        if ( !p.GetSide( end ) && distanceToPoint < -20f ) {

            Ray ray = new Ray( end, startPosition - end );
            float distance;
            p.Raycast( ray, out distance );

            Vector3 point = ray.GetPoint( distance );

            int middlePointDistance = 150;

            point = point.normalized * middlePointDistance;

            Vector3 tangent2forward = ( end - startPosition ).normalized * tangentDistance;
            path.InsertNode( nodeIndex++, point, tangent2forward, -tangent2forward, false, Space.World );
        }

        // The end node's tangents lie along the end's direction from the origin, so the bomb
        // arrives moving toward the origin.
        path.InsertNode( nodeIndex++, end, end.normalized * -tangentDistance, end.normalized * tangentDistance, false, Space.World );

        // Removes the node at the index after the last inserted one twice, dropping what the new
        // path held beyond the inserted nodes.
        path.RemoveNode( nodeIndex );
        path.RemoveNode( nodeIndex );

        // Reuses an existing mover; distance is reset because a reused mover keeps its last value.
        MoveAlongPathWithSpeed move = GetComponent<MoveAlongPathWithSpeed>() ?? gameObject.AddComponent<MoveAlongPathWithSpeed>();

        move.distance = 0f;
        move.enabled = true;
        move.path = path;
        move.AddMovingObject( rotationKeyframeList, transform );
        // 200 units per second along the path.
        move.speed = flySpeed;

        // Waits one frame at a time until the mover reaches the path length.
        while ( move.distance < move.path.length ) {
            yield return null;
        }

        move.enabled = false;
        Destroy( go );

        _bombPartsFlyDeactivate.StartLights();

        // With no WaveManager or an active wave, the parts come back now; otherwise
        // InstanceOnWaveStart restores them when the wave starts.
        if ( WaveManager.Instance == null || WaveManager.Instance.WaveActive ) {
            _bombPartsFlyDeactivate.SetFlying( false, _bombSpecificPartsToDeactivateWhileFlying );
        }

        flyingParticle.Stop();

        // Reparents the flying particle to the pool group so that deactivating the holder below
        // does not deactivate it too.
        flyingParticle.transform.SetParent( PoolManager.Particles.group );

        _bombBase.FlyingParticlesHolder.gameObject.SetActive( false );

        ParticleManager.Instance.PlayEffect( _landingParticlePrefab, transform.position, -transform.position );

        AudioManager.Instance.PlayEffect( _landingSound, end );

        _flying = false;
        // Snaps exactly to the end point and faces the world origin.
        transform.position = end;
        transform.LookAt( Vector3.zero );

        _bombBase.BombAnimator.SetTrigger( "land" );

        if ( _explosionWarnAnimator != null ) {
            _explosionWarnAnimator.SetBool( "Blink", false );
        }

        CapsuleCollider capsuleCollider = GetComponentInChildren<CapsuleCollider>();

        // Destroys each DestructibleMarker object whose colliders, triggers included, overlap the
        // capsule's radius at the landing point.
        foreach ( Collider collider in Physics.OverlapSphere( end, capsuleCollider.radius, 262144, QueryTriggerInteraction.Collide ) ) {
            DestructibleMarker marker = collider.GetComponentInParent<DestructibleMarker>();

            if ( marker != null ) {
                Destroy( marker.gameObject );
            }
        }

        // In tutorial levels the wave-start handler is called directly, which restores the parts
        // and unsubscribes.
        if ( TutorialManager.LevelIsTutorial ) {
            InstanceOnWaveStart( 0 );
        }

        OnBombLanded();
    }

    public void StartBlink() {
        if ( _explosionWarnAnimator != null ) {
            _explosionWarnAnimator.SetBool( "Blink", true );
        }
    }

    public void DoFireAnim() {
        _bombBase.BombAnimator.SetTrigger( "fire" );
    }

    /// <summary>
    /// Marks the step done so Update skips it, and hides its object. The particle plays at that
    /// object's pose only when both are set, and the sound plays at the bomb.
    /// </summary>
    private void ApplyDefuseEffects( int index ) {
        BombBase.DefuseEffectsHolder defuseEffect = _bombBase.DefuseEffects[ index ];

        defuseEffect.Done = true;

        if ( defuseEffect.Deactivate != null ) {
            defuseEffect.Deactivate.SetActive( false );
        }

        if ( defuseEffect.ParticlePrefab != null && defuseEffect.Deactivate != null ) {
            ParticleManager.Instance.PlayEffect( defuseEffect.ParticlePrefab, defuseEffect.Deactivate.transform.position, defuseEffect.Deactivate.transform.rotation );
        }

        AudioManager.Instance.PlayEffect( defuseEffect.Sound, transform.position );
    }

    /// <summary>
    /// Both outcomes despawn the marker and the bomb and schedule the blocker removal. Exploding
    /// adds damage, force and a crater; defusing cancels the reserved crater.
    /// </summary>
    public void SetDestroy( bool explode ) {

        if ( _markerImage != null ) {
            PoolManager.Objects.Despawn( _markerImage );
        }

        _markerImage = null;

        // move back to pool
        PoolManager.Bombs.Despawn( transform );

        // remove blockers
        PathFindingManager.Instance.ScheduleRequest( _removeBlockerRequest );

        if ( explode ) {
            AudioManager.Instance.PlayEffect( _explodeSound, transform.position );

            Quaternion rot = transform.rotation;

            // Tilts the effect -90° about X relative to the bomb's rotation.
            rot *= Quaternion.Euler( -90f, 0f, 0f );

            ParticleManager.Instance.PlayEffect( THResources.Effects.FXExplosionBomb.Load().GetComponent<ParticleSystem>(), transform.position, rot );

            int colliderCount = Physics.OverlapSphereNonAlloc( transform.position, _explosionRadius, _explosionColliders );

            List<Rigidbody> rigidbodies = new List<Rigidbody>();

            for ( int i = 0; i < colliderCount; i++ ) {
                Collider collider = _explosionColliders[ i ];

                // Rigidbodies are de-duplicated, so a body with several colliders is pushed and
                // checked only once.
                if ( collider.attachedRigidbody != null && !rigidbodies.Contains( collider.attachedRigidbody ) ) {
                    rigidbodies.Add( collider.attachedRigidbody );
                }

                IDamagable damagable = collider.GetComponent<IDamagable>();

                // Every damagable except the player takes 9000 here; the player is hit below
                // through its rigidbody, once.
                if ( damagable != null && damagable != Singleton<PhysicsPlayer>.Instance ) {
                    damagable.Damage( 9000f, Vector3.zero, DamageType.BombExplosion );
                }
            }

            for ( int i = 0; i < rigidbodies.Count; i++ ) {
                Rigidbody rb = rigidbodies[ i ];

                // VelocityChange ignores mass, so each body gains _explosionForce (default 10) of
                // velocity pointing away from the bomb.
                rb.AddForce( ( rb.position - transform.position ).normalized * _explosionForce, ForceMode.VelocityChange );

                PhysicsPlayer pp = rb.GetComponentInChildren<PhysicsPlayer>();

                if ( pp != null ) {
                    pp.Damage( _explosionDamage, transform.position, DamageType.BombExplosion );
                }
            }

            CraterManager.Instance.SpawnCrater( transform.position, true );
        } else {
            CraterManager.Instance.CancelCrater( transform.position );

            AudioManager.Instance.PlayEffect( _defuseSound, transform.position );

            Quaternion rot = transform.rotation;

            rot *= Quaternion.Euler( -90f, 0f, 0f );

            ParticleManager.Instance.PlayEffect( THResources.Effects.FXAbstractBombDiffuse.Load().GetComponent<ParticleSystem>(), transform.position, rot );
        }
    }

    /// <summary>
    /// Cancels a pending delayed exit, so leaving and re-entering within 0.1 s keeps defusing
    /// without restarting the sound. Any collider that reaches this trigger counts.
    /// </summary>
    private void TriggerEnter( GameObject go, Collider other ) {
        StopCoroutine( "PlayerExit" );

        if ( _playerInMe ) {
            return;
        }

        Singleton<PlayerDrone>.Instance.DefuseBomb( this );
        _playerInMe = true;

        AudioManager.Instance.PlayEffect( _defuseProgressSound, Singleton<Player>.Instance.transform.position, true, null, 0.2f );
    }

    private void TriggerExit( GameObject go, Collider other ) {
        // Restarts the 0.1 s delay; the coroutine is started by name so StopCoroutine can cancel
        // it by name.
        StopCoroutine( "PlayerExit" );
        StartCoroutine( "PlayerExit" );
    }

    private IEnumerator PlayerExit() {
        yield return new WaitForSeconds( 0.1f );

        PlayerExitInternal();
    }

    /// <summary>
    /// Null checks let this run during teardown, when the singletons may already be gone.
    /// </summary>
    private void PlayerExitInternal() {
        _playerInMe = false;

        if ( Singleton<PlayerDrone>.Instance != null ) {
            Singleton<PlayerDrone>.Instance.StopDefuse();
        }

        if ( AudioManager.Instance != null ) {
            AudioManager.Instance.StopLoopingEffect( _defuseProgressSound, 0.2f );
        }
    }

    protected virtual void OnBombLanded() {
        // Copies the delegate before the null check so a handler removed in between cannot cause a
        // null call.
        Action<Bomb> handler = BombLanded;
        if ( handler != null ) {
            handler( this );
        }
    }
}
