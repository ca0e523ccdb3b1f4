/*
 * Plays sound effects from an array by index, with argument-free helpers for the first two
 * entries.
 */
using JalmeTro.Model.Audio;
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class PlaySfx : MonoBehaviour
	{
		[SerializeField] public Sfx[] sfx;

		public void Play(int index)
		{
			sfx[index].Play();
		}

		public void PlaySfx1()
		{
			Play(0);
		}

		public void PlaySfx2()
		{
			Play(1);
		}
	}
}
