/*
 * Makes an object bob endlessly. After a random delay of up to 1.5 s, it tweens local Y up by
 * _hoverAmount and back, 1.5 s each way, looping forever.
 */
using DG.Tweening;
using THUtils;
using UnityEngine;

public class ShipHover : MonoBehaviour
{
    [SerializeField] private float _hoverAmount = 3.0f;
    private Ease _easing = Ease.InOutSine;

    private void Awake()
    {
        // Read once in Awake, so each loop returns to this height.
        float localStartY = transform.localPosition.y;
        this.DelayExec(Random.Range(0, 1.5f),
            () =>
            {
                DOTween.Sequence()
                    .Append(transform.DOLocalMoveY(localStartY + _hoverAmount, 1.5f).SetEase(_easing))
                    .Append(transform.DOLocalMoveY(localStartY, 1.5f).SetEase(_easing))
                    .SetLoops(-1);
            });
    }
}
