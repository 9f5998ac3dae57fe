using DG.Tweening;
using UnityEngine;

public class WaveTimeLeftMeshCopy : MonoBehaviour
{
	private bool _tweenStarted;
	private Tweener _tween;
	[SerializeField] private bool _bouncy = true;
	private void Start()
	{
		// Shares the mesh of WaveTimeTextMesh, so this object shows the same text.
		GetComponent<MeshFilter>().mesh = WaveTimeTextMesh.Instance.Mesh;
	}

	private void OnEnable()
	{
		_tweenStarted = false;
		_tween = null;
	}
	private void Update()
	{
		// Starts at most once per enable, when under 5 s remain.
		if (WaveManager.Instance != null && _bouncy && !_tweenStarted && WaveManager.Instance.WaveTimeLeft < 5)
		{
			_tweenStarted = true;
			// Pulses endlessly between the current scale and 1.2 times it; OnDisable rewinds and
			// kills the tween.
			_tween = transform.DOScale(transform.localScale * 1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		}
 	}

    private void OnDisable()
    {
        if (_tween != null)
        {
            // Back to the scale the pulse started from, so the next pulse does not grow from it.
            _tween.Rewind();
            _tween.Kill();
        }
    }
}
