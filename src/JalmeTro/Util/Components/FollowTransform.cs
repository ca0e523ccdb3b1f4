/*
 * Each LateUpdate, copies a target's position plus offset onto this object. It can also copy the
 * target's scale times scaleOffset and its local rotation. If this object's active flag differs
 * from the target's active state in the hierarchy, the flags decide whether it mirrors that state,
 * keeps following or destroys itself. A missing target always destroys it.
 */
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class FollowTransform : MonoBehaviour
	{
		[SerializeField] public Transform target;
		[SerializeField] public Vector3 offset;
		[SerializeField] public float scaleOffset = 1.0f;
		[SerializeField] public bool hideIfTargetIsHidden = true;
		[SerializeField] public bool flipOnPlayerDirection;
		[SerializeField] public bool followScale;
		[SerializeField] public bool followHidden;
		[SerializeField] public bool followRotation;
		
		public void LateUpdate()
		{
			// If the Follow's target went null (destroyed or unassigned), delete the visual and bail.
			if (target == null || target.gameObject == null)
			{
				Destroy(gameObject);
				return;
			}

			// hideIfTargetIsHidden takes priority over followHidden; with both off, any mismatch
			// destroys this object.
			if (gameObject.activeSelf != target.gameObject.activeInHierarchy)
			{
				if (hideIfTargetIsHidden)
				{
					gameObject.SetActive(target.gameObject.activeInHierarchy);
					// Returning skips Follow, so a re-shown object catches up to the target on the
					// next LateUpdate.
					return;
				}
				
				if (followHidden)
				{
					Follow();
					return;
				}
				
				Destroy(gameObject);
				return;
			}
			
			Follow();
		}

		private void Follow()
		{
			transform.position = target.position + offset;
			if (followScale)
			{
				transform.localScale = target.localScale * scaleOffset;
			}

			if (followRotation)
			{
				transform.localRotation = target.localRotation;
			}
		}
	}
}
