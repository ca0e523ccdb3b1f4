/*
 * Each time the object is enabled, rewinds the child animator's layer 0 to the beginning and
 * deactivates the object after that state's length plus delay.
 */
using System.Collections;
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class AnimationAutoHide : MonoBehaviour
	{
		[SerializeField] public float delay;
		private Animator _animator;
		private WaitForSeconds _waitTime;

		private void OnEnable()
		{
			_animator = GetComponentInChildren<Animator>();
			// The wait length is read at enable time from whatever state layer 0 reports, before
			// the rewind.
			_waitTime = new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(0).length + delay);
			StartCoroutine(HideOnFinish());
		}

		private IEnumerator HideOnFinish()
		{
			// Rewinds layer 0 to normalized time 0 so each enable replays from the start.
			_animator.Play(0, 0, 0.0f);
			yield return _waitTime;
			gameObject.SetActive(false);
		}
	}
}
