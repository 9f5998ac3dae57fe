/*
 * Keeps the burn particles playing while contact is reported each frame: every DoAcidBurnEffect
 * call starts them and pushes the stop time 0.1 s ahead, and Update stops them once that passes.
 */
using UnityEngine;

public class AcidBurnEffect : THUtils.Singleton<AcidBurnEffect>
{
	[SerializeField] private ParticleSystem _acidBurnParticles;
	private float _acidBurnStopTime;

	private void Update()
	{
		if (_acidBurnParticles.isPlaying && Time.time - _acidBurnStopTime > 0)
		{
			_acidBurnParticles.Stop();
		}
	}

	public void DoAcidBurnEffect()
	{
		if (!_acidBurnParticles.isPlaying)
		{
			_acidBurnParticles.Play();
		}

		_acidBurnStopTime = Time.time + 0.1f;
	}
}
