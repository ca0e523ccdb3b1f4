/*
 * Destroys the root of its hierarchy after the particle system's duration plus its constant start
 * lifetime, timed from Start.
 */
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class ParticleSystemAutoDestroy : MonoBehaviour
	{
		private ParticleSystem ps;

		public void Start()
		{
			ps = GetComponent<ParticleSystem>();
			Destroy(transform.root.gameObject, ps.main.duration + ps.main.startLifetime.constant);
		}
	}
}
