/*
 * Enables jump pads once the dialog phase ends, closing the dialog by code when one is assigned.
 */
using System.Collections;
using THUtils;

public class JumppadTutorialWaypoint : TutorialWaypoint
{
    private void Awake()
    {
        if(_dialog)
            _dialog.CloseType = Dialog.DialogCloseType.Code;
    }

    protected override IEnumerator AfterDialog()
    {
        Singleton<TutorialManager>.Instance.EnableJumppads();
        if (_dialog)
        {
            _dialog.Close();
        }
        yield return null;
    }
}
