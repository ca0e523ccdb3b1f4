/*
 * Base asset type for a sound that plays itself through whatever AudioSource it is handed.
 */
using UnityEngine;

namespace JalmeTro.Model.Audio
{
	public abstract class AudioEvent : ScriptableObject
	{
		public abstract void Play(AudioSource source);
	}
}
