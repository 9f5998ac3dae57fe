/*
 * Shows its dialog as soon as the waypoint becomes active. After the dialog phase, it closes the
 * dialog by code and waits until the player has left the waypoint's collider.
 */
using System.Collections;
using UnityEngine;

public class DialogBeforeReachTutorialWaypoint : TutorialWaypoint
{
    private void Awake()
    {
        _dialog.CloseType = Dialog.DialogCloseType.Code;
    }

    protected override void OnBecomeActive()
    {
        _dialog.gameObject.SetActive(true);
        base.OnBecomeActive();
    }

    protected override IEnumerator AfterDialog()
    {
        _dialog.Close();
        while (PlayerInsideCollider())
        {
            yield return null;
        }
        yield return null;
    }
}
