/*
 * Tests one utility component at a time by building GameObjects by hand rather than loading a
 * level. Each test sets fields directly and advances time with Host.Hold, then checks the outcome.
 * Timed components are sampled once just before and once just after their deadline.
 */
using System.Linq;
using JalmeTro.Example;
using JalmeTro.Model.Audio;
using JalmeTro.Util;
using JalmeTro.Util.Components;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace JalmeTro.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Builds a child named Model that has an animator with a single clip. The timed components
        /// read their duration from this clip's length.
        /// </summary>
        private static Animator AnimatorWithClip(GameObject owner, float length)
        {
            var animator = new GameObject("Model").AddComponent<Animator>();
            // Passing false keeps the child's local values instead of preserving its world
            // position.
            animator.transform.SetParent(owner.transform, false);
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Show", length = length } } };
            return animator;
        }

        [Fact]
        public void TheViewFactoryInstantiatesThePrefabNamedLikeTheTypeOrLogsAndGivesNull()
        {
            var prefab = new GameObject("GameOverView");
            prefab.AddComponent<GameOverView>();
            // This registers the prefab under Views, where the factory looks up a view by its type
            // name. GameplayView is left unregistered so the missing path can be tested.
            Engine.AddResource("Views", prefab);
            var factory = new ViewResourceFactory();
            GameplayView missing = null;

            var view = factory.LoadView<GameOverView>();
            var printed = Play.Printed(() => missing = factory.LoadView<GameplayView>());

            // The view must be a new active instance, not the registered prefab itself.
            Assert.NotSame(prefab, view.gameObject);
            Assert.True(view.gameObject.activeInHierarchy);
            Assert.Null(missing);
            Assert.Contains("Couldn't find view named GameplayView", printed);
        }

        [Fact]
        public void AnimationAutoDestroyDestroysAfterTheClipAndTheDelay()
        {
            var owner = new GameObject("Effect");
            AnimatorWithClip(owner, 0.5f);
            owner.AddComponent<AnimationAutoDestroy>().delay = 0.2f;

            // For example, a clip of 0.5 plus a delay of 0.2 gives 0.7. At 0.6 s the owner must
            // still exist, and by 0.8 s it must be gone. The == null comparison uses Unity's
            // equality, which treats destroyed objects as null.
            Host.Hold(0.6f);
            var before = owner == null;
            Host.Hold(0.2f);

            Assert.False(before);
            Assert.True(owner == null);
        }

        [Fact]
        public void AnimationAutoHideHidesAfterTheClipAndTheDelayOnEachEnable()
        {
            var owner = new GameObject("Popup");
            owner.SetActive(false);
            // The owner starts inactive, so the 0.3 + 0.1 = 0.4 s count begins at SetActive(true).
            // The owner is still shown at 0.3 s and hidden by 0.5 s.
            AnimatorWithClip(owner, 0.3f);
            owner.AddComponent<AnimationAutoHide>().delay = 0.1f;

            owner.SetActive(true);
            Host.Hold(0.3f);
            var shown = owner.activeSelf;
            Host.Hold(0.2f);

            Assert.True(shown);
            Assert.False(owner.activeSelf);
        }

        [Fact]
        public void FollowTransformFollowsWithItsOffsetAndGoesWithItsTarget()
        {
            var target = new GameObject("Target");
            target.transform.position = new Vector3(1, 2, 3);
            var follower = new GameObject("Follower").AddComponent<FollowTransform>();
            follower.target = target.transform;
            follower.offset = new Vector3(0, 1, 0);

            Host.Hold(0.02f);
            var followed = follower.transform.position;
            Object.Destroy(target);
            Host.Hold(0.04f);

            // The target at (1, 2, 3) plus an offset of (0, 1, 0) gives (1, 3, 3). The vectors are
            // compared as text.
            Assert.Equal(new Vector3(1, 3, 3).ToString(), followed.ToString());
            // Destroying the target must also destroy the follower within the next frames.
            Assert.True(follower == null);
        }

        [Fact]
        public void HideIfInactiveTurnsTheRenderersWithTheCheckedObject()
        {
            var watched = new GameObject("Watched");
            var renderer = new GameObject("Mesh").AddComponent<Renderer>();
            var hider = renderer.gameObject.AddComponent<HideIfInactive>();
            hider.gameObjectToCheck = watched;
            hider.renderers = new[] { renderer };

            Host.Hold(0.02f);
            watched.SetActive(false);
            Host.Hold(0.02f);

            Assert.False(renderer.enabled);
        }

        [Fact]
        public void ParticleCollisionsAreForwardedWithBothObjects()
        {
            var forwarder = new GameObject("Particles").AddComponent<ParticleCollisionEventForwarder>();
            var hit = new GameObject("Hit");
            (GameObject, GameObject) got = default;
            forwarder.OnCollisionEvent = (self, other) => got = (self, other);

            // SendMessage calls the component's OnParticleCollision with the hit object. The
            // forwarder must pass on its own GameObject first and the other object second.
            forwarder.gameObject.SendMessage("OnParticleCollision", hit);

            Assert.Equal((forwarder.gameObject, hit), got);
        }

        [Fact]
        public void ParticleSystemAutoDestroyDestroysTheRootAfterDurationAndLifetime()
        {
            var root = new GameObject("Burst");
            var particles = new GameObject("Particles").AddComponent<ParticleSystem>();
            particles.transform.SetParent(root.transform);
            var main = particles.main;
            main.duration = 1f;
            main.startLifetime = 0.5f;
            particles.gameObject.AddComponent<ParticleSystemAutoDestroy>();

            // A duration of 1 plus a lifetime of 0.5 gives 1.5 s. At 1.4 s the object is still
            // there, and by 1.6 s the whole root is gone, not only the particle child.
            Host.Hold(1.4f);
            var before = root == null;
            Host.Hold(0.2f);

            Assert.False(before);
            Assert.True(root == null);
        }

        [Fact]
        public void PlaySfxPlaysTheIndexedSoundThroughTheSfxManager()
        {
            // The started host and a 0.1 s wait give the SfxManager singleton that GetAudioEvent
            // reads from.
            Host.Start();
            Host.Hold(0.1f);
            var player = new GameObject("Button").AddComponent<PlaySfx>();
            player.sfx = new[] { "Coin", "Jump" }.Select(n => (Sfx)Singleton<SfxManager>.Instance.GetAudioEvent(n)).ToArray();

            // The sfx array holds Coin at index 0 and Jump at index 1, and PlaySfx2 must play only
            // Jump.
            player.PlaySfx2();

            Assert.Equal(new[] { "Jump" }, Play.Playing);
        }

        [Fact]
        public void RandomRotationTurnsEachAxisByZeroNinetyOrOneEighty()
        {
            var rotated = new GameObject("Rock").AddComponent<RandomRotation>();
            rotated.transform.localRotation = Quaternion.Euler(1, 2, 3);

            // The starting rotation of Euler(1, 2, 3) would leave components off by hundredths if
            // it were kept. Matching 1, 2 and 3 at three decimals therefore also shows that the
            // component replaces the rotation rather than adding to it.
            Host.Hold(0.02f);
            var turned = rotated.transform.localRotation * new Vector3(1, 2, 3);

            // A turn by multiples of 90 on each axis only reorders the axes and flips their signs.
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { turned.x, turned.y, turned.z }.Select(v => Mathf.Round(Mathf.Abs(v) * 1000f) / 1000f).OrderBy(v => v));
        }

        [Fact]
        public void AReadmeIsADataAssetHoldingItsSections()
        {
            var readme = ScriptableObject.CreateInstance<Readme>();
            readme.sections = new[] { new Readme.Section { heading = "Controls", text = "WASD" } };

            Assert.Equal("WASD", readme.sections.Single().text);
        }
    }
}
