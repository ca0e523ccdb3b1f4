/*
 * Empty MonoBehaviour used as a host for starting coroutines, such as the state machine's
 * transitions.
 */
using UnityEngine;

namespace JalmeTro.Util.Components
{
	public class CoroutineRunner : MonoBehaviour
	{
	}
}
