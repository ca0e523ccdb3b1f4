/*
 * Asset pairing a list of audio events with a buffer size that defaults to five.
 */
using UnityEngine;

namespace JalmeTro.Model.Audio
{
	[CreateAssetMenu(menuName = "JalmeTro/Audio Event Pool")]
	public class AudioEventPool : ScriptableObject
	{
		[SerializeField] public AudioEvent[] audioEvents;
		[SerializeField] public int audioBufferSize = 5;
	}
}
