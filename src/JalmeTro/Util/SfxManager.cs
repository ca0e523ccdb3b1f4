/*
 * Plays pooled sound effects and one music track through Unity audio mixer groups, and turns
 * linear 0..1 volume settings into mixer parameters. OnInit and SetAudioPools size a list of
 * AudioSource components from the pools' buffer sizes and index each pooled AudioEvent by its
 * name. The Play methods then hand out those sources in round-robin order. The throttled methods
 * share one timestamp, so sounds started through any of them are spaced at least
 * WAIT_BETWEEN_SOUNDS apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using JalmeTro.Model.Audio;

namespace JalmeTro.Util
{

public class SfxManager : Singleton<SfxManager>
{
	/// <summary>
	/// Names of exposed mixer parameters that UpdateMixerVolume writes decibel values to.
	/// </summary>
	private const string PROP_MUSIC_VOLUME = "MusicVolume";
	private const string PROP_SFX_VOLUME = "SfxVolume";
	private const string PROP_SFX_GAMEPLAY_VOLUME = "SfxGameplayVolume";
	/// <summary>
	/// Minimum gap in seconds between sounds started by the throttled play methods.
	/// </summary>
	private const float WAIT_BETWEEN_SOUNDS = 0.07f;

	public AudioEventPool[] audioPools;
	public AudioMixerGroup sfxMixerGroup;
	public AudioMixerGroup musicMixerGroup;
	public AudioSource _musicSource;

	public AudioMixerGroup OutputAudioMixerGroup
	{
		get
		{
			return this._audioMixerGroup;
		}
		set
		{
			this._audioMixerGroup = value;
			// Re-applies the stored SFX volume to the new group, and also resets the active group,
			// replacing any group set earlier through SetActiveMixerGroup.
			UpdateMixerVolume(this._audioMixerGroup, PROP_SFX_VOLUME, this._volume);
			this._activeMixerGroup = this._audioMixerGroup;

			// Reroutes every existing source; when OnInit runs the list is still empty here, so
			// sources are routed as they are created.
			foreach(AudioSource audio in this._audioSources)
			{
				audio.outputAudioMixerGroup = this._audioMixerGroup;
			}
		}
	}
	public float Volume
	{
		get
		{
			return this._volume;
		}
		set
		{
			// Input outside 0..1 is clamped, so 1.5 is stored as 1.
			this._volume = Mathf.Clamp01(value);
			if (this._audioMixerGroup != null)
			{
				UpdateMixerVolume(this._audioMixerGroup, PROP_SFX_VOLUME,this._volume);
			}
		}
	}
	public AudioMixerGroup GameplayMixerGroup { get; internal set; }
	public float GameplayVolume
	{
		get
		{
			return this._gameplayVolume;
		}
		set
		{
			this._gameplayVolume = Mathf.Clamp01(value);
			if (this.GameplayMixerGroup != null)
			{
				UpdateMixerVolume(this.GameplayMixerGroup, PROP_SFX_GAMEPLAY_VOLUME, this._gameplayVolume);
			}
		}
	}
	public float MusicVolume
	{
		get
		{
			return this._musicVolume;
		}
		set
		{
			this._musicVolume = Mathf.Clamp01(value);
			if(this.musicMixerGroup != null)
			{
				UpdateMixerVolume(this.musicMixerGroup, PROP_MUSIC_VOLUME, this._musicVolume);
			}
		}
	}
	public AudioClip MusicTrack
	{
		get
		{
			return this._musicSource.clip;
		}
		set
		{
			// Assigning a clip starts playing it at once.
			this._musicSource.clip = value;
			this._musicSource.Play();
		}
	}

	Dictionary<string, AudioEvent> _audioEvents = new Dictionary<string, AudioEvent>();

	List<AudioSource> _audioSources = new List<AudioSource>();
	int _currentSource;
	float _volume = 1.0f;
	private float _gameplayVolume = 1.0f;
	float _musicVolume = 1.0f;
	AudioMixerGroup _audioMixerGroup;
	AudioMixerGroup _activeMixerGroup;
	bool _mute = false;

	protected SfxManager()
	{
	}

	protected override void OnInit() 
	{
		this.OutputAudioMixerGroup = sfxMixerGroup;
		
		// One source per buffer slot across all pools, e.g. sizes 4 and 6 give 10 sources; the
		// loop only adds, so extra existing sources remain.
		int targetAudioSourceCount = audioPools.Sum((p) => { return p.audioBufferSize; });
		while(this._audioSources.Count < targetAudioSourceCount)
		{
			AudioSource audio = this.gameObject.AddComponent<AudioSource>();
			audio.outputAudioMixerGroup = this._audioMixerGroup;
			this._audioSources.Add(audio);
		}
		
		this._audioEvents.Clear();
		foreach(AudioEventPool p in audioPools)
		{
			foreach (AudioEvent e in p.audioEvents)
			{
				// Dictionary.Add throws on a duplicate event name, including one repeated across
				// different pools.
				this._audioEvents.Add(e.name, e);
			}
		}
		this._currentSource = 0;
	}

	private AudioSource GetAudioSource()
	{
		AudioSource audio = _audioSources[_currentSource];
		// Cycles the index, e.g. with 3 sources 0, 1, 2, 0; once all are in use the next call
		// reuses the source handed out earliest. An empty list throws on the index.
		_currentSource = ((_currentSource + 1) % _audioSources.Count);

		return audio;
	}

	void UpdateMixerVolume(AudioMixerGroup group, string prop, float volume)
	{
		if(_mute)
		{
			volume = 0;
		}
		// Zero or muted is sent as -80 dB, which also avoids taking the logarithm of zero.
		if(volume == 0)
		{
			group.audioMixer.SetFloat(prop, -80);
			return;
		}

		// Mathf.Log is the natural logarithm, so 0.5 maps to about -13.9 and 1 maps to 0.
		group.audioMixer.SetFloat(prop, Mathf.Log(volume) * 20);
	}

    public void Mute(bool mute)
    {
		if (mute != _mute)
		{
			_mute = mute;
			// Only the SFX parameter is re-applied here; the music and gameplay parameters keep
			// their values.
			if (this._audioMixerGroup != null)
			{
				UpdateMixerVolume(this._audioMixerGroup, PROP_SFX_VOLUME, this._volume);
			}
		}
	}

	/// <summary>
	/// Static, so one timestamp is shared by all throttled methods and every instance.
	/// </summary>
	static float lastSoundTime = 0;
	public AudioSource PlayMenuSFX(string category)
	{
		// E.g. last sound at 1.00 s: a call at 1.05 s is dropped and returns null, a call at 1.08
		// s plays.
		if (Time.time - lastSoundTime > WAIT_BETWEEN_SOUNDS)
		{
			AudioSource returnedSource = Play(category);
			// An unknown category returns null and leaves the timestamp unchanged, so the next
			// call is not held back.
			if (returnedSource != null)
			{
				lastSoundTime = Time.time;
				return returnedSource;
			}
		}
		return null;
	}

	public AudioSource Play(string category)
	{
		if(!this._audioEvents.ContainsKey(category))
		{
			Debug.Log("SfxManager: Could not find category " + category);
			return null;
		}

		return this.Play(this._audioEvents[category]);
	}

	public AudioSource PlayAudioWithWait(string category)
	{
		if (!this._audioEvents.ContainsKey(category))
		{
			Debug.Log("SfxManager: Could not find category " + category);
			return null;
		}

		return this.PlayAudioEventWithWait(this._audioEvents[category]);
	}

	public AudioSource Play(AudioClip clip)
	{
		// Loop and pitch are reset because the reused source may still carry settings from an
		// earlier sound.
		AudioSource audio = this.GetAudioSource();
		audio.clip = clip;
		audio.loop = false;
		audio.pitch = 1.0f;
		audio.outputAudioMixerGroup = _activeMixerGroup;

		audio.Play();

		return audio;
	}

	public AudioSource Play(AudioEvent clip)
	{
		// Routing and loop are set before the event's Play receives the source; pitch is not reset
		// here.
		AudioSource audio = this.GetAudioSource();
		audio.outputAudioMixerGroup = _activeMixerGroup;
		audio.loop = false;
		clip.Play(audio);

		return audio;
	}

	public void SetActiveMixerGroup(AudioMixerGroup activeGroup)
	{
		this._activeMixerGroup = activeGroup;
	}

	public AudioEvent GetAudioEvent(string category)
	{
		if (!this._audioEvents.ContainsKey(category))
		{
			Debug.Log("SfxManager: Could not find category " + category);
			return null;
		}
		return this._audioEvents[category];
	}

	public AudioSource PlayAudioClipWithWait(AudioClip clip)
	{
		if (Time.time - lastSoundTime > WAIT_BETWEEN_SOUNDS)
		{
			AudioSource audio = this.GetAudioSource();
			audio.clip = clip;
			audio.loop = false;
			audio.pitch = 1.0f;
			audio.outputAudioMixerGroup = _activeMixerGroup;

			audio.Play();
			lastSoundTime = Time.time;

			return audio;
		}
		return null;
	}

	public AudioSource PlayAudioEventWithWait(AudioEvent clip, AudioMixerGroup mixerGroup = null)
	{

		if (Time.time - lastSoundTime > WAIT_BETWEEN_SOUNDS)
		{
			AudioSource audio = this.GetAudioSource();
			// Unity's bool conversion picks the passed group unless it is null or destroyed.
			audio.outputAudioMixerGroup = mixerGroup ? mixerGroup : _activeMixerGroup;
			audio.loop = false;
			clip.Play(audio);
			lastSoundTime = Time.time;

			return audio;
		}
		return null;
	}

	public void StopAll()
    {
        foreach(AudioSource audio in _audioSources)
        {
            audio.Stop();
        }
    }

	public void SetAudioPools(AudioEventPool[] pools)
	{
		List<AudioEventPool> audioPoolsList = new List<AudioEventPool>();
		if(audioPools != null)
			audioPoolsList.AddRange(audioPools);

		List<AudioEventPool> newAudioPools = new List<AudioEventPool>(pools);
		// After this loop audioPoolsList holds only pools being dropped and newAudioPools only
		// pools being added; pools present in both keep their sources.
		foreach (AudioEventPool pool in pools)
		{
			if(audioPoolsList.Contains(pool))
			{
				audioPoolsList.Remove(pool);
				newAudioPools.Remove(pool);
			}
		}

		int targetAudioSourceCount = _audioSources.Count;

		// E.g. 10 sources from A(4) and B(6), new pools B and C(3): 10 - 4 + 3 = 9, so one source
		// is removed.
		audioPoolsList.ForEach( p => targetAudioSourceCount -= p.audioBufferSize);
		newAudioPools.ForEach(p => targetAudioSourceCount += p.audioBufferSize);

		if(targetAudioSourceCount > _audioSources.Count)
		{
			while (this._audioSources.Count < targetAudioSourceCount)
			{
				AudioSource audio = this.gameObject.AddComponent<AudioSource>();
				audio.outputAudioMixerGroup = this._audioMixerGroup;
				this._audioSources.Add(audio);
			}
		}
		else if (targetAudioSourceCount < _audioSources.Count)
		{
			while (this._audioSources.Count > targetAudioSourceCount)
			{
				// Sources are taken from the front of the list and destroyed, whatever they are
				// playing.
				AudioSource audio = _audioSources[0];
				_audioSources.RemoveAt(0);
				Destroy(audio);
			}
		}

		this.audioPools = pools;

		// The name map is rebuilt from the whole new set, and the index is reset since the list
		// may have shrunk.
		this._audioEvents.Clear();
		foreach (AudioEventPool p in this.audioPools)
		{
			foreach (AudioEvent e in p.audioEvents)
			{
				this._audioEvents.Add(e.name, e);
			}
		}

		this._currentSource = 0;
	}
}

}
