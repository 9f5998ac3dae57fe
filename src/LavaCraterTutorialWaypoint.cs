/*
 * Registers its fail dialog as the one the manager shows after a respawn, then runs the base
 * dialog-end behavior.
 */
using System.Collections;
using THUtils;
using UnityEngine;

public class LavaCraterTutorialWaypoint : TutorialWaypoint
{
    [SerializeField] private Dialog _failDialog;

    protected override IEnumerator AfterDialog()
    {
        Singleton<TutorialManager>.Instance.SetRespawnDialog(_failDialog);
        yield return base.AfterDialog();
    }
}
