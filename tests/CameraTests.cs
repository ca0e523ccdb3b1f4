/*
 * Tests how the FreeLook rig's heading reacts to keys. The E and Q triggers tween m_XAxis by 90
 * degrees. Aim keys nudge the heading, and F snaps the heading to the nearest multiple of ninety
 * and sets the height. Walking afterwards shows that movement follows the current heading.
 */
using Cinemachine;
using JalmeTro.Example;
using UnityEngine;
using Xunit;

namespace JalmeTro.Tests
{
    public class CameraTests
    {
        private static CinemachineFreeLook Rig => Object.FindObjectOfType<CinemachineFreeLook>();

        [Fact]
        public void TriggersTurnTheHeadingByNinetyOverAThirdOfASecondAndWalkingFollowsIt()
        {
            Play.ToLevel();
            var start = Play.Player.transform.position;

            Host.Hold("E 0.1");
            // This value is sampled partway through the tween, so it must lie strictly between 0
            // and -90.
            var turning = Rig.m_XAxis.Value;
            Host.Hold("- 0.5");
            var turned = Rig.m_XAxis.Value;
            Host.Hold("W 1");
            var walked = Play.Player.transform.position - start;
            Host.Hold("Q 0.1");
            Host.Hold("- 0.5");

            Assert.InRange(turning, -89f, -1f);
            Assert.Equal(-90f, turned);
            // With the heading at -90, walking forward with W must move along -x only, leaving z
            // untouched.
            Assert.True(walked.x < -5f && Mathf.Abs(walked.z) < 0.01f);
            Assert.Equal(0f, Rig.m_XAxis.Value);
        }

        [Fact]
        public void AimAddsInputAndFocusSnapsTheHeadingToTheNearestNinetyOfTheYaw()
        {
            Play.ToLevel();

            Host.Hold("LeftArrow 0.1");
            Host.Hold("- 0.1");
            var aimed = Rig.m_XAxis.Value;
            Host.Hold("F 0.1");
            Host.Hold("- 0.5");

            // LeftArrow moves the heading by -2 × aimStrengthX while held. F then snaps it back to
            // 0 and puts the height at 0.57.
            Assert.Equal(-2 * Object.FindObjectOfType<CameraControl>().aimStrengthX, aimed, 3);
            Assert.Equal(0f, Rig.m_XAxis.Value);
            Assert.Equal(0.57f, Rig.m_YAxis.Value);
        }

        [Fact]
        public void ATurnSnapsToTheNearestNinetyAndASecondTurnDuringTheTweenIsIgnored()
        {
            Play.ToLevel();
            // For example, from 30 the nearest ninety is 0, so E lands on -90. If the second E
            // inside the 0.1 s gap were accepted, the heading would end at -180.
            Rig.m_XAxis.Value = 30f;

            Host.Hold("E 0.1");
            Host.Hold("- 0.1");
            Host.Hold("E 0.1");
            Host.Hold("- 0.5");

            Assert.Equal(-90f, Rig.m_XAxis.Value);
        }
    }
}
