/*
 * Tests the player's item abilities by pressing keys through Host and watching the character
 * afterwards. Every test starts with WalkToItems, and the number of seconds walked decides which
 * pickups in the row the player has collected. The test then drives jumps and charges with timed
 * key holds. It samples positions, the animator state name from Play.State, the equipment pieces
 * attached under bones, and the player's looping audio, and asserts on them only at the end.
 */
using System.Linq;
using JalmeTro.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace JalmeTro.Tests
{
    public class AbilityTests
    {
        // From the first checkpoint, walks the row of items: boots at 18, double-jump boots at 22,
        // drill at 26, glide at 30, hover at 34.
        private static void WalkToItems(float seconds)
        {
            Play.ToLevel();
            Host.Hold("Digit1 0.02");
            // Standing still briefly after the checkpoint key lets the player settle before
            // walking. The final pause lets the walk stop, so later measurements start from rest.
            Host.Hold("- 0.2");
            Host.Hold("W " + seconds);
            Host.Hold("- 0.3");
        }

        /// <summary>
        /// Finds an equipped piece by the "(Clone)" suffix that instantiated prefabs carry, and by
        /// the name of the bone it hangs from. Inactive children are included so a hidden piece,
        /// such as a drill that is not showing, is still found. Gives null when the piece is
        /// absent.
        /// </summary>
        private static GameObject Piece(string prefab, string joint) => Play.Player.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name == prefab + "(Clone)" && t.parent.name == joint)?.gameObject;

        private static Vector3 At => Play.Player.transform.position;

        private static Collider DrillableWall()
        {
            // Casts ten units towards -x from (0, 3, 27), across the row near the drill pickup,
            // and hits only the Drillable layer. The collider comes back null once nothing is hit,
            // which is how the tests tell that the wall was destroyed.
            Physics.Raycast(new Vector3(0, 3, 27), new Vector3(-1, 0, 0), out var hit, 10f, LayerMask.GetMask("Drillable"));
            return hit.collider;
        }

        [Fact]
        public void BootsChargeOnTheGroundJumpHigherTheLongerHeldAndBounceOffAWall()
        {
            WalkToItems(1.1f);

            var before = At;
            // Holding W while charging must not walk far. Checks further down allow at most 0.2 of
            // travel along z during the 0.3 s charge.
            Host.Hold("W+Space 0.3");
            var charging = Play.State;
            var chargeAt = At;
            Host.Hold("- 0.02");
            var shortJump = Play.HighestWithin(1.5f);
            Host.Hold("Space 1.5");
            Host.Hold("- 0.02");
            var longJump = Play.HighestWithin(2f);
            Host.Hold("D+Space 0.5");
            Host.Hold("D 0.1");
            var launchX = At.x;
            // Pressing A after the wall launch must not pull the player back. x still has to grow
            // while A is held, so the launch overrides steering for that stretch.
            Host.Hold("A 0.3");
            var lockedX = At.x;
            Host.Hold("- 1.5");

            Assert.NotNull(Piece("BootPiece", "LeftFoot"));
            Assert.Equal("ChargingJump", charging);
            Assert.InRange(chargeAt.z - before.z, 0f, 0.2f);
            Assert.True(longJump > shortJump + 1f);
            Assert.True(lockedX > launchX);
            Assert.True(At.x < 4f && At.x > 0.5f);
            Assert.True(Play.Player.Grounded);
        }

        [Fact]
        public void DoubleJumpBootsReplaceTheBootsAndJumpOnceMoreOnAFreshPressWhileFalling()
        {
            WalkToItems(1.7f);

            // The first hold uses up the ground jump, and the pause lets the player begin to fall.
            // The next fresh press must lift the player more than 2 above the falling height. A
            // third press must give no further jump, so y keeps dropping.
            Host.Hold("Space 1");
            Host.Hold("- 0.8");
            var falling = At.y;
            Host.Hold("Space 0.1");
            var second = Play.HighestWithin(1f);
            var fallingAgain = At.y;
            Host.Hold("Space 0.1");

            Assert.Null(Piece("BootPiece", "LeftFoot"));
            Assert.NotNull(Piece("WingedBootPiece", "LeftFoot"));
            Assert.True(second > falling + 2f);
            Assert.True(At.y < fallingAgain);
        }

        [Fact]
        public void ABootsJumpIntoADrillableWallShowsTheDrillDestroysTheWallAndGoesThrough()
        {
            WalkToItems(2.4f);
            // The raycast is taken before the jump so the test can show the wall existed and later
            // vanished.
            var wall = DrillableWall();

            Host.Hold("A+Space 1");
            Host.Hold("A 1.1");
            var drillShown = Piece("DrillPiece", "RightHand").activeSelf;
            var drillState = Play.State;
            Host.Hold("- 1");
            var wallAfter = DrillableWall();
            Host.Hold("- 1.5");

            Assert.NotNull(wall);
            Assert.True(drillShown);
            Assert.Equal("ChargeAttack", drillState);
            Assert.Null(wallAfter);
            Assert.True(At.x < -6f);
        }

        [Fact]
        public void GlideReplacesTheFallWhileSpaceIsHeldSteersAndEndsOnRelease()
        {
            WalkToItems(3.1f);
            // Single() also checks that glide adds exactly one AudioSource to the player, and that
            // source is the loop checked here.
            var loop = Play.Player.GetComponentsInChildren<AudioSource>().Single();

            // The first hold jumps and the short release ends it. The second hold of Space while
            // in the air starts gliding.
            Host.Hold("Space 1.5");
            Host.Hold("- 0.1");
            Host.Hold("Space 1.2");
            var x = At.x;
            Host.Hold("D+Space 0.3");
            var glideFall = Play.Player.Velocity.y;
            var wings = Piece("WingsPiece", "Spine");
            var looping = loop.isPlaying;
            var steered = At.x - x;
            Host.Hold("- 0.1");

            // A glide falls at a fixed rate of ten fixed steps of gravity. For example, with a
            // gravity of -9.81 and a fixed step of 0.02, the vertical speed stays at -1.962 to
            // three decimals.
            Assert.Equal(Play.Player.Gravity * 10f * Time.fixedDeltaTime, glideFall, 3);
            Assert.NotNull(wings);
            Assert.True(looping);
            Assert.True(steered > 1f);
            Assert.Null(Piece("WingsPiece", "Spine"));
            Assert.False(loop.isPlaying);
            Assert.True(Play.Player.Velocity.y < glideFall);
        }

        [Fact]
        public void HoverHoldsTheApexForTimeToHoverSteerable()
        {
            WalkToItems(3.8f);

            Host.Hold("Space 1");
            Host.Hold("- 0.8");
            var apex = At;
            Host.Hold("D 0.5");
            var hovering = At;
            var loop = Play.Player.GetComponentsInChildren<AudioSource>().Last();
            var looping = loop.isPlaying;
            // Turning the ragdoll on and off again is the step after which the hover must have
            // ended. The later checks expect the player to have dropped more than 0.5 and the loop
            // to have stopped.
            Play.Player.EnableRagdoll(true);
            Play.Player.EnableRagdoll(false);
            Host.Hold("- 1.8");

            Assert.True(apex.y > 2f);
            Assert.Equal(apex.y, hovering.y, 3);
            Assert.True(hovering.x > apex.x + 1f);
            Assert.True(At.y < hovering.y - 0.5f);
            Assert.True(looping && !loop.isPlaying);
        }

        [Fact]
        public void RemovingAbilitiesDestroysTheirPiecesAndARecoveryWithGlideStandsUp()
        {
            WalkToItems(3.1f);

            // This sequence jumps high and taps Space briefly in the air, then waits long enough
            // for a hard landing. In that landing the character controller is switched off.
            Host.Hold("Space 2");
            Host.Hold("- 0.9");
            Host.Hold("Space 0.04");
            Host.Hold("- 3");
            var ragdolled = !Play.Player.Controller.enabled;
            Host.Hold("W 0.2");
            Host.Hold("- 0.5");
            var stood = Play.Player.Controller.enabled && Play.Player.Grounded;
            // Removing glide takes away its looping AudioSource, so no sources are left on the
            // player. Removing everything then takes the winged boots and the drill, and Space no
            // longer starts a charge.
            Play.Player.RemoveAbility(AbilityType.Glide);
            Host.Hold("- 0.02");
            var loops = Play.Player.GetComponentsInChildren<AudioSource>().Length;
            Play.Player.RemoveAllAbilities();
            Host.Hold("- 0.02");

            Assert.True(ragdolled);
            Assert.True(stood);
            Assert.Equal(0, loops);
            Assert.Null(Piece("WingedBootPiece", "LeftFoot"));
            Assert.Null(Piece("DrillPiece", "RightHand"));
            Host.Hold("Space 0.5");
            Assert.NotEqual("ChargingJump", Play.State);
        }

        [Fact]
        public void ChargeHeightRunsFromMinJumpHeightToMaxJumpHeight()
        {
            WalkToItems(1.1f);

            Host.Hold("Space 0.02");
            Host.Hold("- 0.02");
            // Subtracting 1 removes the player's standing height, which PlayerTests checks as y ≈
            // 1, leaving only the rise. For example, heights of 0.5 and 2.4 allow tops in [0.65,
            // 0.75] and [3.45, 3.6].
            var lowest = Play.HighestWithin(1.2f) - 1f;
            Host.Hold("Space 2.5");
            Host.Hold("- 0.02");
            var highest = Play.HighestWithin(2f) - 1f;

            // A launch of sqrt(-3 g h) rises 1.5 h, a little less in fixed steps.
            Assert.InRange(lowest, 1.5f * 0.5f - 0.1f, 1.5f * 0.5f);
            Assert.InRange(highest, 1.5f * 2.4f - 0.15f, 1.5f * 2.4f);
        }

        [Fact]
        public void ADoubleJumpNeedsAPressNotAButtonAlreadyHeld()
        {
            WalkToItems(1.7f);

            Host.Hold("Space 0.3");
            Host.Hold("- 0.1");
            var highest = At.y;
            // The jump key is still held from the earlier press. Sixty frames of holding Space
            // must never give a second jump, so the peak stays under 2.3 and the player lands
            // again.
            for (var i = 0; i < 60; i++)
            {
                Host.Hold(Host.FrameLength, Key.Space);
                highest = System.Math.Max(highest, At.y);
            }

            Assert.True(highest < 2.3f);
            Assert.True(Play.Player.Grounded);
        }

        [Fact]
        public void TheDrillDoesNotStartOnAWallOutsideTheDrillableLayer()
        {
            WalkToItems(2.4f);

            Host.Hold("D+Space 0.5");
            Host.Hold("D 0.1");
            var shown = false;
            // The drill piece is checked on every frame, so a drill that showed only briefly is
            // still caught. The wall on the +x side is not on the Drillable layer, so the drill
            // must never show there.
            for (var i = 0; i < 75; i++)
            {
                Host.Hold(Host.FrameLength);
                shown |= Piece("DrillPiece", "RightHand").activeSelf;
            }

            Assert.False(shown);
            Assert.True(At.x < 4f);
        }
    }
}
