/*
 * Plays the level through keyboard input and reads the results from scene objects. Checkpoint keys
 * Digit1 and Digit2 place the player, and walking keys carry it to coins, the falling platform,
 * the goal or the kill floor. Results come from the session's coin count, the labels of the coins
 * and timer views, the active build index and the playing sounds.
 */
using JalmeTro.Example;
using JalmeTro.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace JalmeTro.Tests
{
    public class LevelTests
    {
        private static Vector3 At => Play.Player.transform.position;
        private static string CoinsLabel => Object.FindObjectOfType<GameplayView>().coinsText.text;
        private static string TimerLabel => Object.FindObjectOfType<UITimer>().timeText.text;

        [Fact]
        public void EachCoinWalkedIntoAddsOneAndTheLabelShowsIt()
        {
            Play.ToLevel();
            Host.Hold("Digit1 0.02");

            Host.Hold("W 0.6");

            // Two coins lie within 0.6 s of walking from the first checkpoint. Both count in the
            // session and on the label, and no Coin objects remain.
            Assert.Equal(2, Object.FindObjectOfType<GameSession>().coins);
            Assert.Equal("2", CoinsLabel);
            Assert.Null(Object.FindObjectOfType<Coin>());
        }

        [Fact]
        public void TheTimerCountsOneSecondAhead()
        {
            Play.ToLevel(0.1f);
            var first = TimerLabel;

            Host.Hold(2f);

            // The timer shows one whole second ahead. After about 0.1 s it reads 00:01, and two
            // seconds later it reads 00:03.
            Assert.Equal("00:01", first);
            Assert.Equal("00:03", TimerLabel);
        }

        [Fact]
        public void TheGoalStopsTheTimerShowsTheSummaryAndAKeyAfterTwoSecondsReplays()
        {
            Play.ToLevel();
            Host.Hold("Digit2 0.02");
            Host.Hold("W 4.6");
            var frozen = TimerLabel;
            var view = Object.FindObjectOfType<GameOverView>();
            // This Space press falls within the first two seconds of the summary, so it must not
            // replay and the scene stays at 1.
            Host.Hold("Space 0.1");
            Host.Hold("- 2");
            var sceneBeforeTwoSeconds = SceneManager.GetActiveScene().buildIndex;
            // The slowed time scale lets the test show that a replay resets it to 1. The kept
            // manager reference lets the test show that the old SfxManager is destroyed and a new
            // one replaces it.
            Time.timeScale = 0.5f;
            var keptManager = Singleton<SfxManager>.Instance;
            Host.Hold("Space 0.1");
            var sceneAfter = SceneManager.GetActiveScene().buildIndex;
            var timeScale = Time.timeScale;
            // The replay flag skips Host.Start because scene 0 is already loaded.
            Play.ToLevel(0.1f, true);

            Assert.Equal("TIME: " + frozen, view.timer.text);
            Assert.Equal("TOTAL COINS: 0", view.coins.text);
            Assert.Equal(1, sceneBeforeTwoSeconds);
            Assert.Equal(0, sceneAfter);
            Assert.Equal(1f, timeScale);
            Assert.True(keptManager == null && Singleton<SfxManager>.Instance != null);
            Assert.Contains("Land", Play.Playing);
        }

        [Fact]
        public void ThePlatformFallsWhenThePlayerTouchesItsTriggerOnce()
        {
            Play.ToLevel();
            Host.Hold("Digit2 0.02");
            var body = Object.FindObjectOfType<PlatformCollision>().GetComponent<Rigidbody>();

            // S walks from the second checkpoint onto the platform. The trigger turns the body
            // dynamic, so it falls below -1, and the PlatformCollision is removed, so the platform
            // cannot fire again.
            Host.Hold("S 0.6");
            Host.Hold("- 0.5");

            Assert.False(body.isKinematic);
            Assert.True(body.position.y < -1f);
            Assert.Null(Object.FindObjectOfType<PlatformCollision>());
        }

        [Fact]
        public void RReloadsTheLevelCheckpointKeysPlaceThePlayerAndTheKillFloorReloads()
        {
            Play.ToLevel();
            Host.Hold("Digit1 0.02");
            Host.Hold("W 0.6");
            Host.Hold("R 0.02");
            Host.Hold("- 0.1");
            var reloaded = (At, Object.FindObjectOfType<GameSession>().coins, TimerLabel);
            Host.Hold("Digit2 0.02");
            Host.Hold("- 0.3");
            var checkpoint = At;
            var standing = Play.Player.Controller.enabled && Play.Player.Grounded;
            Host.Hold("Digit1 0.02");
            Host.Hold("D 3");
            Host.Hold("- 3");

            // R restores the spawn at (0, 6, 0), resets the coins to 0 and restarts the timer.
            Assert.Equal((new Vector3(0, 6, 0), 0, "00:01"), reloaded);
            Assert.Equal(new Vector3(0, 1, 48), checkpoint);
            Assert.True(standing);
            // Walking off with D for 3 s reaches the kill floor. The reload then puts the player
            // back near x = 0.
            Assert.Equal(0f, At.x, 1);
        }

        [Fact]
        public void TheTimerShowsWholeSecondsOneAhead()
        {
            Play.ToLevel();
            // For example, 59.48 + 0.02 gives 59.5 s elapsed, which must already display as 01:00.
            Object.FindObjectOfType<UITimer>().timeElapsed = 59.48f;

            Host.Hold(0.02f);

            Assert.Equal("01:00", TimerLabel);
        }

        [Fact]
        public void TheCoinsLabelStaysAsAuthoredWhileTheCountIsZero()
        {
            Play.ToLevel();
            Object.FindObjectOfType<GameplayView>().coinsText.text = "authored";

            Host.Hold(0.5f);
            var atZero = CoinsLabel;
            Host.Hold("Digit1 0.02");
            Host.Hold("W 0.3");

            Assert.Equal("authored", atZero);
            Assert.Equal("1", CoinsLabel);
        }
    }
}
