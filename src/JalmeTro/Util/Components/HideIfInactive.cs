/*
 * Keeps a set of renderers enabled only while another object's own active flag is set, checked at
 * Start and then polled each Update.
 */
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class HideIfInactive : MonoBehaviour
	{
		[SerializeField] public GameObject gameObjectToCheck;
		[SerializeField] public Renderer[] renderers;

		private bool _lastActive;
		
		private void Start()
		{
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			// Uses activeSelf, so a checked object under an inactive parent still counts as
			// active.
			_lastActive = gameObjectToCheck.activeSelf;
			foreach (var rend in renderers)
			{
				rend.enabled = _lastActive;
			}
		}

		private void Update()
		{
			if (_lastActive != gameObjectToCheck.activeSelf)
			{
				UpdateVisibility();
			}
		}
	}
}
