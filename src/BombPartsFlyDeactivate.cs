/*
 * Switches bomb parts between a flying and a resting look, and blinks the bomb's lights. SetFlying
 * hides the serialized parts and the caller's parts while flying and shows them again otherwise,
 * and it turns the lights off only when flight starts. StartLights gives each light its own
 * DOTween sequence, with start times staggered.
 */
using UnityEngine;
using DG.Tweening;

public class BombPartsFlyDeactivate : MonoBehaviour
{
    [SerializeField]
    GameObject[] _partsToDeactivateWhileFlying;
    [SerializeField]
    GameObject[] _lights;

    public void SetFlying(bool flying, GameObject[] additionalParts)
    {
        for (int i = 0; i < _partsToDeactivateWhileFlying.Length; i++)
        {
            _partsToDeactivateWhileFlying[i].SetActive(!flying);
        }
        for (int i = 0; i < additionalParts.Length; i++)
        {
            additionalParts[i].SetActive(!flying);
        }
        if (flying)
        {
            for (int i = 0; i < _lights.Length; i++)
            {
                _lights[i].SetActive(false);
            }
        }
    }

    public void StartLights()
    {
        float maxLightDuration = 3;

        //Start with all on
        float time = 0;

        for (int i = 0; i < _lights.Length; i++)
        {
            Sequence s = DOTween.Sequence();

            s.AppendInterval(time);

            time += Random.Range(0.3f, 0.5f);

            // The start delay was read before the increment, so each light starts 0.3 to 0.5 s
            // after the previous one while its share of the 3 s window shrinks. By the sixth to
            // tenth light, t is zero or less and that sequence gets no steps.
            float remainingTime = (maxLightDuration - time);
            float t = Mathf.Min(2, remainingTime);
            bool on = true;
            while (t > 0)
            {
                float duration;
                if (on)
                    duration = Random.Range(0.4f, 0.7f);
                else
                    duration = Random.Range(0.1f, 0.5f);

                // An off step that would overrun ends the loop, while an on step is clipped, so a
                // light ends lit unless an off step uses up exactly the remaining time.
                if (duration > t && !on)
                    break;

                duration = Mathf.Min(t, duration);

                // These are copies for the lambda, because i and on change before the callback
                // runs.
                int j = i;
                bool bOn = on;

                s.AppendCallback(() => { _lights[j].SetActive(bOn); });

                s.AppendInterval(duration);
                t -= duration;

                on = !on;
            }
        }
    }
}
