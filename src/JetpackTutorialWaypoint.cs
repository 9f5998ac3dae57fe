/*
 * Teaches the jetpack as a timed run. Before the dialog, it sets the fuel multiplier, enables the
 * jetpack and makes the fuel bar blink. After the dialog, it loops: input stays blocked until a
 * click or Space, then the current position becomes the respawn point and a countdown of
 * _runDuration seconds starts. Reaching the next waypoint's collider in time ends the loop.
 * Otherwise the player is respawned with a refilled jetpack, and the fail dialog appears once the
 * player is active and the camera is above them; then the attempt repeats.
 */
using System.Collections;
using RALVONO.Pickup;
using static THResources;
using THUtils;
using UnityEngine;

public class JetpackTutorialWaypoint : TutorialWaypoint
{
    [SerializeField] private Dialog _failDialog;
    /// <summary>
    /// Created in BeforeDialog and hidden only after a successful run.
    /// </summary>
    private Transform _blinkEffect;
    [SerializeField] private float _jetpackFuelMultiplier = 1.5f;
    [SerializeField] private float _runDuration = 10;

    private void Awake()
    {
        _dialog.CloseType = Dialog.DialogCloseType.Code;
        _failDialog.CloseType = Dialog.DialogCloseType.Code;
    }

    protected override IEnumerator BeforeDialog()
    {
        SingletonAutoInstance<GlobalModifier>.Instance.JetpackFuelMultiplier = _jetpackFuelMultiplier;
        Singleton<TutorialManager>.Instance.EnableJetpack();
        Singleton<JetpackBar>.Instance.SetVisibility(true);
        Singleton<JetpackBar>.Instance.SetBlink(true);
        _blinkEffect = SpawnBlinkEffect();
        return base.BeforeDialog();
    }

    protected override IEnumerator AfterDialog()
    {
        while (true)
        {
            Singleton<PhysicsPlayer>.Instance.BlockInput = true;
            yield return new WaitForSeconds(0.08f);
            while (GvrController.ClickButtonDown == false && Input.GetKeyDown(KeyCode.Space) == false)
            {
                yield return null;
            }
            Singleton<TutorialManager>.Instance.SetRespawnPosition();
            Singleton<PhysicsPlayer>.Instance.BlockInput = false;
            Singleton<PhysicsPlayer>.Instance.Jetpack(true, false);
            var raceEndTime = Time.time + _runDuration;
            Singleton<TutorialCountdownDisplay>.Instance.StartCountdown(_runDuration);
            // Polling stops at the deadline even mid-flight; e.g. with _runDuration 10 started at
            // time 3, the loop ends by time 13.
            while (Singleton<TutorialManager>.Instance.GetNextWaypoint().PlayerInsideCollider() == false && Time.time < raceEndTime)
            {
                yield return null;
            }
            // Both dialogs close whether the run succeeded or failed, so a fail dialog from an
            // earlier attempt does not stay open.
            _dialog.Close();
            _failDialog.Close();

            // The collider is checked again because the loop above also exits on timeout.
            if (Singleton<TutorialManager>.Instance.GetNextWaypoint().PlayerInsideCollider())
            {
                Singleton<TutorialCountdownDisplay>.Instance.Hide();
                break;
            }

            Singleton<TutorialManager>.Instance.RespawnPlayer(true, true, refillJetpack: true);
            while (!Singleton<Player>.Instance.gameObject.activeInHierarchy || !Singleton<CameraAbovePlayer>.Instance.IsAbovePlayer)
            {
                yield return null;
            }
            
            _failDialog.gameObject.SetActive(true);
            
            yield return null;
        }

        Singleton<JetpackBar>.Instance.SetBlink(false);
        _blinkEffect.gameObject.SetActive(false);
        yield return null;
    }

    private static Transform SpawnBlinkEffect()
    {
        Transform blinkEffect = Effects.FXGlowBarFuel.Instantiate().transform;
        blinkEffect.parent = Singleton<JetpackBar>.Instance.Background;
        blinkEffect.localRotation = Quaternion.identity;
        blinkEffect.localPosition = Vector3.zero;
        blinkEffect.localScale = Vector3.one;
        return blinkEffect;
    }
}
