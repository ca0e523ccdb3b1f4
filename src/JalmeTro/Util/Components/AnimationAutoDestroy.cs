/*
 * Destroys its object once the child animator's current layer-0 state has run its length plus an
 * extra delay, timed from Start.
 */
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class AnimationAutoDestroy : MonoBehaviour
	{
		[SerializeField] public float delay;
		private void Start()
		{
			Destroy(gameObject, GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).length + delay);
		}
	}
}
