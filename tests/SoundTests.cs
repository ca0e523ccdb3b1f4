/*
 * Tests the SfxManager on a started host. It covers category playback over a round-robin buffer of
 * sources, logging for unknown names, gaps between rate-limited plays, mixer volume in decibels,
 * and swapping the audio pools. The pools are built in code from one-second generated clips.
 */
using System.Linq;
using JalmeTro.Example;
using JalmeTro.Model.Audio;
using JalmeTro.Util;
using UnityEngine;
using Xunit;

namespace JalmeTro.Tests
{
    public class SoundTests
    {
        private static SfxManager StartedManager()
        {
            Host.Start();
            Host.Hold(0.1f);
            return Singleton<SfxManager>.Instance;
        }

        private static AudioEventPool Pool(string name, int size, params string[] events)
        {
            var pool = ScriptableObject.CreateInstance<AudioEventPool>();
            pool.name = name;
            pool.audioBufferSize = size;
            pool.audioEvents = events.Select(e =>
            {
                var sfx = ScriptableObject.CreateInstance<Sfx>();
                sfx.name = e;
                // The clip holds 44100 samples at 44100 Hz in one channel, so it is one second
                // long.
                sfx.clip = AudioClip.Create(e, 44100, 1, 44100, false);
                return (AudioEvent)sfx;
            }).ToArray();
            return pool;
        }

        /// <summary>
        /// The count subtracts the manager's music source, leaving only the pooled buffer sources.
        /// </summary>
        private static int Sources(SfxManager manager) => manager.GetComponentsInChildren<AudioSource>().Length - 1;

        [Fact]
        public void PlaysByCategoryRoundRobinOverTheBufferedSources()
        {
            var manager = StartedManager();

            var first = manager.Play("Jump");
            // There are five sources, so the five plays get distinct sources, and the sixth play
            // wraps around to the first one and retakes it for Land.
            var others = Enumerable.Range(0, 4).Select(_ => manager.Play("Coin")).ToArray();
            var sixth = manager.Play("Land");
            // Assigning a music track starts the music source, and StopAll leaves that source
            // playing.
            manager.MusicTrack = AudioClip.Create("Music", 44100, 1, 44100, false);

            Assert.Equal(5, Sources(manager));
            Assert.Equal(5, others.Append(first).Distinct().Count());
            Assert.Same(first, sixth);
            Assert.Equal("Land", sixth.clip.name);
            Assert.True(sixth.isPlaying);
            Assert.True(manager._musicSource.isPlaying);
            manager.StopAll();
            Assert.DoesNotContain(manager.GetComponentsInChildren<AudioSource>(), s => s != manager._musicSource && s.isPlaying);
        }

        [Fact]
        public void UnknownCategoryLogsAndGivesNull()
        {
            var manager = StartedManager();
            AudioSource source = null;

            var printed = Play.Printed(() => source = manager.Play("Nothing"));

            Assert.Null(source);
            Assert.Contains("Could not find category Nothing", printed);
        }

        [Fact]
        public void RateLimitedPlaysRefuseASecondSoundWithinTheGap()
        {
            var manager = StartedManager();

            var first = manager.PlayMenuSFX("Coin");
            var tooSoon = manager.PlayAudioWithWait("Jump");
            Host.Hold(0.08f);
            var grouped = manager.PlayAudioEventWithWait(manager.GetAudioEvent("Jump"), manager.musicMixerGroup);
            Host.Hold(0.08f);
            // Marking a source as looping shows that a rate-limited clip play clears loop on the
            // source it returns.
            manager.GetComponentsInChildren<AudioSource>()[3].loop = true;
            var after = manager.PlayAudioClipWithWait(AudioClip.Create("Click", 441, 1, 44100, false));

            Assert.NotNull(first);
            Assert.Null(tooSoon);
            Assert.Same(manager.musicMixerGroup, grouped.outputAudioMixerGroup);
            Assert.False(after.loop);
        }

        [Fact]
        public void VolumesGoToTheMixerInDecibels()
        {
            var manager = StartedManager();
            var mixer = manager.sfxMixerGroup.audioMixer;

            manager.Volume = 0f;
            mixer.GetFloat("SfxVolume", out var silent);
            manager.Volume = 0.5f;
            mixer.GetFloat("SfxVolume", out var half);
            manager.Mute(true);
            mixer.GetFloat("SfxVolume", out var muted);

            Assert.Equal(-80f, silent);
            // Zero volume and mute both give the -80 dB floor. 0.5 gives -13.86, which equals
            // 20·ln 0.5 to two places.
            Assert.Equal(-13.86f, half, 2);
            Assert.Equal(-80f, muted);
        }

        [Fact]
        public void SetAudioPoolsAddsNewOnlyPoolsAndTakesOldOnlyOnes()
        {
            var manager = StartedManager();
            var a = Pool("A", 4, "a");
            var b = Pool("B", 6, "b");
            var c = Pool("C", 3, "c");

            manager.SetAudioPools(new[] { a, b });
            Host.Hold(0.02f);
            var afterAb = Sources(manager);
            // Worked from 10 = 4 + 6: swapping to {b, c} drops the 4 sources of a, keeps b's 6 and
            // adds c's 3, for 9. The manager's starting pools are already gone after the first
            // call.
            manager.SetAudioPools(new[] { b, c });
            Host.Hold(0.02f);

            Assert.Equal(10, afterAb);
            Assert.Equal(9, Sources(manager));
            Assert.NotNull(manager.Play("c"));
        }
    }
}
