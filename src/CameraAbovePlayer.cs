/*
 * Keeps the camera on a sphere around the world origin, looking inward at a target that is the
 * player by default. Update smooths the camera toward the point above the target, holds it on a
 * radius that eases between a normal and a zoomed-in distance, and blends its up vector. A
 * coroutine polls the bomb spawner every 0.2 s to choose the zoom. OverrideViewTarget swaps the
 * target and raises the speed limit until the camera is back over the player.
 */
using System.Collections;
using System.Collections.Generic;
using THUtils;
using UnityEngine;

public class CameraAbovePlayer : Singleton<CameraAbovePlayer>
{
    [SerializeField]
    private float _distance = 235;
    [SerializeField]
    private float _smoothTime = 0.1f;
    [SerializeField]
    private float _maxSpeed = 90;
    [SerializeField]
    private float _maxSpeedCutscene = 300;

    [SerializeField]
    private float _zoomInDistance = 190;
    [SerializeField]
    private float _startZoomInAtBombDistance = 40;
    [SerializeField]
    private float _startZoomOutAtBombDistance = 50;
    [SerializeField]
    private float _zoomSpeed = 0.1f;

    [SerializeField]
    private float _cameraStaticTime = 0;

    private Transform _lookAtTarget;
    private Vector3 _velocity;
    private bool _zoomIn;

    private float _targetDistance, _currentDistance;
    private float _distanceToViewTarget;
    public float DistanceToViewTarget
    {
        get
        {
            return _distanceToViewTarget;
        }
    }

    public bool IsAbovePlayer
    {
        get
        {
            // This measures the angle at the origin between camera and target, so it reads true
            // within 5 degrees whatever their distances from the origin.
            return Vector3.Angle(transform.position, _lookAtTarget.position) < 5;
        }
    }

    private float _currentMaxSpeed;
    private bool _notPlayer;
    private Vector3 _oldWorldUp;

    void Start()
    {
        _lookAtTarget = PhysicsPlayer.Instance.transform;
        transform.position = _lookAtTarget.position.normalized * _distance;
        transform.LookAt(Vector3.zero, _lookAtTarget.right);
        _currentDistance = _distance;
        StartCoroutine(CheckBombZoom());
        _currentMaxSpeed = _maxSpeed;
    }

    void Update()
    {
        // The timer keeps counting below zero; PauseCameraMovement sets it again, freezing the
        // camera for that many seconds.
        _cameraStaticTime -= Time.deltaTime;
        if (_cameraStaticTime > 0)
            return;

        _targetDistance = _zoomIn ? _zoomInDistance : _distance;
        // The easing is exponential: with the default 0.1 at 60 fps, the distance closes about
        // 0.17 percent of the gap each frame.
        _currentDistance = Mathf.Lerp(_currentDistance, _targetDistance, _zoomSpeed * Time.deltaTime);

        // SmoothDamp uses unscaled time, so following continues when the time scale changes, while
        // the zoom above uses scaled time.
        transform.position = Vector3.SmoothDamp(transform.position, _lookAtTarget.position.normalized * _currentDistance, ref _velocity, _smoothTime, _currentMaxSpeed, Time.unscaledDeltaTime);

        var normal = transform.position.normalized;
        // SmoothDamp moves in a straight line that cuts through the sphere, so projecting back
        // keeps the radius exact.
        transform.position = normal * _currentDistance;

        // Measures from the target to the point at the target's own radius directly under the
        // camera, which is zero when the camera is straight above the target.
        _distanceToViewTarget = Vector3.Distance(normal * _lookAtTarget.position.magnitude, _lookAtTarget.position);

        Vector3 up = _lookAtTarget.right;

        // A non-player target uses its up axis and the player uses its right axis. In both cases
        // the stored vector is blended toward that axis at twice the frame time, so switching
        // targets turns the view gradually.
        if (_notPlayer)
        {
            _oldWorldUp = Vector3.Lerp(_oldWorldUp, _lookAtTarget.up, Time.deltaTime * 2);
            up = _oldWorldUp;
        }
        else
        {
            _oldWorldUp = Vector3.Lerp(_oldWorldUp, up, Time.deltaTime * 2);
            up = _oldWorldUp;
        }
        transform.LookAt(Vector3.zero, up);
    }

    public void OverrideViewTarget(Transform target)
    {
        Debug.Log("Override View Target - " + target, target);
        _notPlayer = target != null;
        _lookAtTarget = _notPlayer ? target : PhysicsPlayer.Instance.transform;
        //Save distance to normal target to know when we are directly above the player again
        _distanceToViewTarget = Vector3.Distance(transform.position.normalized * _lookAtTarget.position.magnitude, _lookAtTarget.position);

        _currentMaxSpeed = _maxSpeedCutscene;

        if (!_notPlayer)
        {
            // Updating the distance at switch time stops this check from passing on the previous
            // target's value. Once the camera is within 5 units of directly above the player, the
            // normal speed limit returns.
            this.DelayUntil(() => { return _distanceToViewTarget <= 5; }, () => {
                _currentMaxSpeed = _maxSpeed;
            }, 0.1f);
        }
        else
        {
            // Blending toward the new target starts from the player's right axis, the up vector
            // used while following the player.
            _oldWorldUp = PhysicsPlayer.Instance.transform.right;
        }
    }

    public void PauseCameraMovement(float duration)
    {
        _cameraStaticTime = duration;
    }

    IEnumerator CheckBombZoom()
    {
        while (true)
        {
            // This gives hysteresis: with the defaults, zoom starts inside 40 units of a bomb and
            // ends only beyond 50, so a player at 45 keeps whichever zoom was active.
            _zoomIn = BombSpawner.Instance.PlayerNearBomb(_zoomIn ? _startZoomOutAtBombDistance : _startZoomInAtBombDistance);
            yield return new WaitForSeconds(0.2f);
        }
    }

}
