/*
 * Asset holding menu button clips and a clip-keyed dictionary of per-clip settings: volume, mixer
 * group and an optional custom AudioSource prefab.
 */
using UnityEngine;
using AdvancedInspector;
using UnityEngine.Audio;

public class AudioClipSettings : THUtils.ScriptableSingleton<AudioClipSettings>
{
	[Inspect]
	private AudioMixerGroup _useMixerGroupForNewEntries;

	public AudioClip MenuButtonHoverEnter;
	public AudioClip MenuButtonHoverExit;
	public AudioClip MenuButtonClick;

	/// <summary>
	/// The inspector builds new dictionary entries through OnReleaseConstructor, so each new entry
	/// starts with volume 1 and _useMixerGroupForNewEntries as its group.
	/// </summary>
	[Constructor("OnReleaseConstructor")] 
	public AudioClipSettingsDictionary Settings = new AudioClipSettingsDictionary();

	[System.Serializable]
	public class AudioClipSettingsHolder
	{
		public float Volume = 1;
		public AudioMixerGroup MixerGroup;
		[DontAllowSceneObject]
		public AudioSource CustomAudioSourcePrefab;

		public override string ToString()
		{
			// Appends ", CustomSource" only when a custom prefab is set.
			return string.Format("Volume: {0}, MixerGroup: {1}{2}", Volume, MixerGroup, (CustomAudioSourcePrefab != null ? ", CustomSource" : string.Empty));
		}
	}

	private object OnReleaseConstructor()
	{
		return new AudioClipSettingsHolder {MixerGroup = _useMixerGroupForNewEntries};
	}

	/// <summary>
	/// This non-generic subclass gives Unity a concrete type to serialize for the generic
	/// dictionary.
	/// </summary>
	[System.Serializable]
	public class AudioClipSettingsDictionary : UDictionary<AudioClip, AudioClipSettingsHolder>
	{

	}
}
