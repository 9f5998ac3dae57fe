/*
 * Gives animation events or other callers a parameterless Play that starts the assigned
 * AudioSource.
 */
using UnityEngine;

public class PlayAudioSourceAnimEvent : MonoBehaviour
{
	[SerializeField] private AudioSource _audio;

	public void Play()
	{
		_audio.Play();
	}
}
