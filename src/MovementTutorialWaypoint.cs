/*
 * Blocks player input before the dialog and reports a blocked-input override to the base class.
 * After the dialog, it waits _allowMovementAfter seconds and unblocks input. It closes the dialog
 * only once the player has moved out of the waypoint's collider.
 */
using System.Collections;
using THUtils;
using UnityEngine;

public class MovementTutorialWaypoint : TutorialWaypoint
{
    [SerializeField] private float _allowMovementAfter = 1.0f;

    private void Awake()
    {
        if(_dialog != null)
            _dialog.CloseType = Dialog.DialogCloseType.Code;
    }

    protected override bool OverrideBlockInput
    {
        get { return true; }
    }

    protected override IEnumerator BeforeDialog()
    {
        Singleton<PhysicsPlayer>.Instance.BlockInput = true;
        return base.BeforeDialog();
    }

    protected override IEnumerator AfterDialog()
    {
        yield return new WaitForSeconds(_allowMovementAfter);
        Singleton<PhysicsPlayer>.Instance.BlockInput = false;
        while (PlayerInsideCollider())
        {
            yield return null;
        }

        if (_dialog != null)
        {
            _dialog.Close();
        }
        yield return null;
    }
}
