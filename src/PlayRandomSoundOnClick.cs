/*
 * Plays a clip from a RandomBucket on OnClicked and ignores clicks until the previous clip's
 * length has passed in unscaled time; for example, a 1.5 s clip started at 10 blocks clicks until
 * 11.5.
 */
using THUtils;
using UnityEngine;

public class PlayRandomSoundOnClick : MonoBehaviour
{
    [SerializeField]
    private AudioSource _audioSource;
    [SerializeField]
    private AudioClip[] _audio;
    private RandomBucket<AudioClip> _bucket;
    private float _nextPlayTime;

    private void Awake()
    {
        _bucket = new RandomBucket<AudioClip>(1, false, _audio);
    }

    public void OnClicked()
    {
        if (Time.unscaledTime > _nextPlayTime)
        {
            _audioSource.clip = _bucket.Next;
            _nextPlayTime = Time.unscaledTime + _audioSource.clip.length;

            _audioSource.Play();
        }
        
    }


}
