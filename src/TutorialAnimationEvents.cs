/*
 * Forwards three parameterless calls to the tutorial manager's intro-arrival, beam-out and
 * outro-trigger handlers.
 */
using THUtils;
using UnityEngine;

public class TutorialAnimationEvents : MonoBehaviour
{
    public void IntroSpaceshipArrived()
    {
        Singleton<TutorialManager>.Instance.IntroSpaceshipArrived();
    }

    public void BeamOutPlayer()
    {
        Singleton<TutorialManager>.Instance.BeamOutPlayer();
    }

    public void OutroTrigger()
    {
        Singleton<TutorialManager>.Instance.OutroTriggerReached();
    }
}
