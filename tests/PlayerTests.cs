/*
 * Tests walking and falling for the player character. Most tests reach the level and steer with
 * held keys, then compare positions, the enabled state of the controller and animator, grounding
 * and sounds. The input-mapping test instead builds a bare Character and feeds move contexts
 * directly.
 */
using JalmeTro.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace JalmeTro.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void WalksAlongTheDominantAxisRelativeToTheCameraThenIdles()
        {
            Play.ToLevel();
            var start = Play.Player.transform.position;

            Host.Hold("W 1");
            var forward = Play.Player.transform.position;
            var walkState = Play.State;
            Host.Hold("D 1");
            var right = Play.Player.transform.position;
            // W and D together have equal strength, and the tie goes to z. The diagonal hold
            // therefore moves only along z.
            Host.Hold("W+D 0.5");
            var diagonal = Play.Player.transform.position;
            Host.Hold("- 0.5");

            Assert.Equal("Walk", walkState);
            Assert.True(forward.z - start.z > 4f && Mathf.Abs(forward.x - start.x) < 0.01f);
            Assert.True(right.x - forward.x > 5f && Mathf.Abs(right.z - forward.z) < 0.01f);
            Assert.True(Mathf.Abs(diagonal.x - right.x) < 0.01f && diagonal.z - right.z > 2f);
            Assert.True(Play.Player.Grounded);
            Assert.Equal(start.y, Play.Player.transform.position.y, 3);
            Assert.Equal("Idle", Play.State);
        }

        [Fact]
        public void AHardLandingRagdollsUntilMoveInputStandsThePlayerUpWhereItLies()
        {
            Play.ToLevel();

            // Walking 2 s forward from the spawn at height 6 carries the player off an edge into a
            // hard landing.
            Host.Hold("W 2");
            Host.Hold("- 1");
            // A lying player has both the controller and the animator off.
            var lying = Play.Player.Controller.enabled || Play.Player.animator.enabled;
            var fallPlayed = System.Array.IndexOf(Play.Playing, "Fall") >= 0;
            // The first rigidbody under the animator serves as the hips. The player must later
            // stand within 0.5 of its z, at a height of 1.
            var hips = Play.Player.animator.GetComponentsInChildren<Rigidbody>()[0].position;
            Host.Hold("- 1");
            var stillLying = !Play.Player.Controller.enabled;
            Host.Hold("W 0.2");
            Host.Hold("- 0.5");
            var stood = Play.Player.transform.position;
            Host.Hold("W 0.5");

            Assert.False(lying);
            Assert.True(fallPlayed);
            Assert.True(stillLying);
            Assert.True(Play.Player.Controller.enabled && Play.Player.animator.enabled && Play.Player.Grounded);
            Assert.True(Mathf.Abs(stood.z - hips.z) < 0.5f && Mathf.Abs(stood.y - 1f) < 0.01f);
            Assert.True(Play.Player.transform.position.z - stood.z > 2f);
        }

        [Fact]
        public void MoveInputKeepsOnlyItsDominantAxisAndATieGoesToZ()
        {
            var character = new GameObject("Player").AddComponent<Character>();

            character.OnMove(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(0.8f, 0.3f)));
            var mostlyX = character.InputDirection;
            // For example, (0.8, 0.3) keeps only its larger x, giving (0.8, 0, 0). (-0.7, 0.7) is
            // a tie, so only z is kept, giving (0, 0, 0.7).
            character.OnMove(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(-0.7f, 0.7f)));

            Assert.Equal(new Vector3(0.8f, 0, 0), mostlyX);
            Assert.Equal(new Vector3(0, 0, 0.7f), character.InputDirection);
        }

        [Fact]
        public void WalkingWaitsOutTheLandingDelay()
        {
            Play.ToLevel(0.1f);
            var landed = Play.Player.transform.position;

            // ToLevel(0.1) ends just after the player lands, so a 0.1 s W press falls within the
            // landing delay and must not move the player.
            Host.Hold("W 0.1");
            var held = Play.Player.transform.position;
            Host.Hold("W 0.5");

            Assert.Equal(landed.z, held.z, 3);
            Assert.True(Play.Player.transform.position.z - held.z > 1f);
        }

        [Fact]
        public void ALandingSlowerThanFallFloorVelocityStaysStanding()
        {
            Play.ToLevel();
            // Lowering the threshold to -12 makes the same walk off the ledge land below it, so
            // the player stays upright at y ≈ 1.
            Play.Player.fallFloorVelocity = -12f;

            Host.Hold("W 2");
            Host.Hold("- 1");

            Assert.True(Play.Player.Controller.enabled);
            Assert.True(Play.Player.Grounded);
            Assert.Equal(1f, Play.Player.transform.position.y, 2);
        }
    }
}
