/*
 * Three transition kinds, differing in whether enter and exit run in parallel.
 */
namespace JalmeTro.Util.Fsm
{
	public enum TransitionType
	{
		EnterThenExit,
		EnterParallelThenExitParallel,
		EnterThenExitParallel
	}
}
