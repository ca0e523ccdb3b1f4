/*
 * Provides shared helpers that drive the game like a player through Host and read its state. They
 * reach the level, sample the highest point over a span of frames, name the current animator
 * state, list the sounds that are playing, and capture console output. Other test classes call
 * these helpers between Host.Hold steps.
 */
using System;
using System.IO;
using System.Linq;
using JalmeTro.Example;
using JalmeTro.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalmeTro.Tests
{
    /// <summary>Plays the start as a person would, through the host's set-up.</summary>
    internal static class Play
    {
        public static Character Player => Object.FindObjectOfType<Character>();

        /// <summary>From the start (or, on a replay, from scene 0 loaded) through the splash into the level, then waits.</summary>
        public static void ToLevel(float wait = 0.5f, bool replay = false)
        {
            if (!replay) Host.Start();
            // Each wait of 2.1 s outlasts a screen before the following Space press. The first
            // press leaves the splash and the second starts the level.
            foreach (var line in new[] { "- 2.1", "Space 0.1", "- 2.1", "Space 0.02" })
            {
                Host.Hold(line);
            }
            Host.Hold(wait);
        }

        public static float HighestWithin(float seconds)
        {
            var highest = Player.transform.position.y;
            // The 1e-4 tolerance stops float drift from adding one frame. For example, if
            // FrameLength were 0.02, a span of 1.5 s would sample exactly 75 frames.
            for (var t = 0f; t < seconds - 1e-4f; t += Host.FrameLength)
            {
                Host.Hold(Host.FrameLength);
                highest = Math.Max(highest, Player.transform.position.y);
            }
            return highest;
        }

        /// <summary>
        /// The hash of the current state on layer 0 is compared with each known name. The result is
        /// null when the state is none of them.
        /// </summary>
        public static string State => new[] { "Idle", "Walk", "JumpStart", "JumpEnd", "ChargingJump", "ChargeAttack" }
            .FirstOrDefault(s => Animator.StringToHash(s) == Player.animator.GetCurrentAnimatorStateInfo(0).shortNameHash);

        public static string[] Playing => Singleton<SfxManager>.Instance.GetComponentsInChildren<AudioSource>()
            .Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();

        /// <summary>
        /// The finally block puts the previous console writer back even when the action throws, so
        /// later tests still print normally.
        /// </summary>
        public static string Printed(Action action)
        {
            var before = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(before);
            }
            return printed.ToString();
        }
    }
}
