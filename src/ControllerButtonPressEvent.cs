/*
 * Invokes the inspector-set UnityEvent each time the controller's click button is released,
 * deferring the call through DelayExec with zero delay.
 */
using UnityEngine;
using UnityEngine.Events;

using THUtils;

public class ControllerButtonPressEvent : MonoBehaviour
{
    [SerializeField]
    UnityEvent _onPress;

    void Update()
    {
        if (GvrController.ClickButtonUp)
        {
            this.DelayExec(0, () =>
            {
                _onPress.Invoke();
            });
        }
    }
}
