/*
 * Before the dialog, starts the outro cutscene and waits for its trigger to be reached. After the
 * dialog, tells the manager to resume the cutscene.
 */
using System.Collections;
using static THResources;
using THUtils;

public class EndCustsceneWaypoint : TutorialWaypoint
{
    protected override IEnumerator BeforeDialog()
    {
        Singleton<TutorialManager>.Instance.StartEndCutscene();
        while (!Singleton<TutorialManager>.Instance.OutroCutsceneTriggerReached) yield return null;
    }

    protected override IEnumerator AfterDialog()
    {
        Singleton<TutorialManager>.Instance.LastDialogClosed();
        yield return null;
    }
}
