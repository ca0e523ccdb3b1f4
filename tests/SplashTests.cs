/*
 * Checks that the example game shows its splash view, then its controls view, then the level
 * scene, by feeding timed key steps to Host and recording a description after each step.
 */
using System.Linq;
using JalmeTro.Example;
using Xunit;

namespace JalmeTro.Tests
{
    public class SplashTests
    {
        [Fact]
        public void SplashThenControlsThenTheLevelEachAfterTwoSecondsAndAKey()
        {
            Host.Start();

            // The first Space comes before the splash has run two seconds and is ignored, so the
            // first three snapshots are all splash.
            var seen = new[] { "- 1", "Space 0.1", "- 1.5", "Space 0.1", "- 2.1", "Space 0.1", "- 0.1" }
                .Select(line => { Host.Hold(line); return Host.Describe(); }).ToArray();

            Assert.All(seen.Take(3), line => Assert.StartsWith("scene 0 Splash | view splash", line));
            Assert.All(seen.Skip(3).Take(2), line => Assert.StartsWith("scene 0 Splash | view controls", line));
            Assert.All(seen.Skip(5), line => Assert.StartsWith("scene 1 Level | player", line));
        }
    }
}
