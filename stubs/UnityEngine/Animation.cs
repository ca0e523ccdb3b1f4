// Stand-in for Unity's Animator: it only keeps which state is current, and takes the states and
// their lengths from the clips of its controller (the first is the default state). Nothing is
// animated here.
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private string _state;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => unchecked(hash * 31 + c));

        public void CrossFade(string stateName, float normalizedTransitionDuration) => _state = stateName;

        /// <summary>Makes the state with that hash current; 0 keeps (restarts) the current one.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            var clip = Clips().FirstOrDefault(c => StringToHash(c.name) == stateNameHash);
            if (clip) _state = clip.name;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var state = _state ?? Clips().FirstOrDefault()?.name;
            return state == null ? default : new AnimatorStateInfo
            {
                shortNameHash = StringToHash(state),
                length = Clips().FirstOrDefault(c => c.name == state)?.length ?? 0f
            };
        }

        private AnimationClip[] Clips() => runtimeAnimatorController?.animationClips ?? new AnimationClip[0];
    }
}
