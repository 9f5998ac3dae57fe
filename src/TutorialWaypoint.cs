using System.Collections;
using THUtils;
using UnityEngine;

/// <summary>
/// One tutorial step: marks itself, waits until the player reaches its trigger, then runs
/// BeforeDialog, shows its dialog (waiting for the player to close it unless code closes it) and
/// runs AfterDialog.
/// </summary>
public class TutorialWaypoint : MonoBehaviour
{
    [SerializeField] protected Dialog _dialog;

    /// <summary>
    /// True where the step handles the player's input itself while its dialog is shown.
    /// </summary>
    protected virtual bool OverrideBlockInput
    {
        get { return false; }
    }

    public IEnumerator DoWaypoint()
    {
        OnBecomeActive();
        while (!PlayerInsideCollider())
        {
            yield return null;
        }

        yield return BeforeDialog();

        if (_dialog != null)
        {
            _dialog.gameObject.SetActive(true);
            if (_dialog.CloseType != Dialog.DialogCloseType.Code)
            {
                if (!OverrideBlockInput) Singleton<PhysicsPlayer>.Instance.BlockInput = true;
                while (_dialog.gameObject.activeSelf)
                {
                    yield return null;
                }
                if (!OverrideBlockInput) Singleton<PhysicsPlayer>.Instance.BlockInput = false;
            }
        }

        yield return AfterDialog();
    }

    /// <summary>
    /// True while the active player stands within this waypoint's trigger sphere.
    /// </summary>
    public bool PlayerInsideCollider()
    {
        var player = Singleton<PhysicsPlayer>.Instance;
        var trigger = GetComponent<SphereCollider>();
        if (player == null || !player.gameObject.activeInHierarchy || trigger == null) return false;

        return Vector3.Distance(player.transform.position, transform.TransformPoint(trigger.center)) <= trigger.radius * transform.lossyScale.x;
    }

    protected virtual void OnBecomeActive()
    {
        Singleton<TutorialManager>.Instance.SetWaypointMarker(transform, false);
    }

    protected virtual IEnumerator BeforeDialog()
    {
        yield break;
    }

    protected virtual IEnumerator AfterDialog()
    {
        yield break;
    }
}
