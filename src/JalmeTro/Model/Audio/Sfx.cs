using JalmeTro.Util;
using UnityEngine;

namespace JalmeTro.Model.Audio
{
	[CreateAssetMenu(menuName = "JalmeTro/Sfx")]
	public class Sfx : AudioEvent
	{
		public AudioClip clip;

		public override void Play(AudioSource source)
		{
			source.clip = clip;
			source.Play();
		}

		/// <summary>
		/// Plays through the kept SfxManager's pooled sources.
		/// </summary>
		public void Play()
		{
			Singleton<SfxManager>.Instance.Play(this);
		}
	}
}
