/*
 * Builds the splash and level scenes in code each time SceneManager loads one, then drives the
 * engine from input lines and reports what a player would see. Start must run first. It sets the
 * build settings, hooks Build to sceneLoaded, asks for scene 0 and runs a zero-length frame so the
 * load happens. Each Hold sets the held keys once through Press, which turns changes in them into
 * keyboard state and into input-action callbacks on whatever Character and CameraControl exist,
 * then runs frames of FrameLength. Sounds and piece prefabs are made once and shared by both
 * scenes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using JalmeTro.Model;
using JalmeTro.Model.Audio;
using JalmeTro.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace JalmeTro.Example
{
    /// <summary>
    /// The host's part, as Unity and the project's two scenes would do it: the build settings, what
    /// each scene holds, the engine loop, the keyboard and the input actions' callbacks, and one
    /// line of what a player sees.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Equal to the engine's default Time.fixedDeltaTime of 0.02, so each frame of this length
        /// runs exactly one fixed step with physics.
        /// </summary>
        public const float FrameLength = 0.02f;
        /// <summary>
        /// Filled on the first Build only. The splash's SfxManager pool and the level's character
        /// and abilities then hold the very same Sfx objects.
        /// </summary>
        private static readonly Dictionary<string, Sfx> Sounds = new Dictionary<string, Sfx>();
        /// <summary>
        /// Cached by name, so "BootPiece" asked for by both feet is one object, put under Resources
        /// once.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        /// <summary>
        /// Clip order for the level's Animator; the first, Idle, is the state the animator starts
        /// in. Describe maps the current state's hash back through this list, so a state not listed
        /// shows no name.
        /// </summary>
        private static readonly string[] States = { "Idle", "Walk", "JumpStart", "JumpMiddle", "JumpEnd", "ChargingJump", "ChargeAttack" };

        /// <summary>Loads scene 0, as the player does when it starts.</summary>
        public static void Start()
        {
            // Build index 0 is Splash and 1 is Level; Build chooses what to make by this index.
            Engine.scenes = new[] { "Splash", "Level" };
            // Removing before adding keeps a second Start from building every scene twice.
            SceneManager.sceneLoaded -= Build;
            SceneManager.sceneLoaded += Build;
            // Empties the keyboard state before the first frame.
            Press(new Key[0]);
            // LoadScene only asks for the load. Frame(0f) carries it out at the end of a frame
            // with no time passing and no fixed step.
            SceneManager.LoadScene(0);
            Engine.Frame(0f);
        }

        /// <summary>An input line: the keys held (Key names joined with +, or -) and for how many seconds.</summary>
        public static void Hold(string line)
        {
            // Empty entries are dropped, so extra spaces are fine. "W+Space 0.5" holds W and Space
            // for 0.5 s, and "- 1" holds nothing for 1 s. An unknown key name makes Enum.Parse
            // throw, and a line without a second word fails on words[1].
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var keys = words[0] == "-" ? new Key[0] : words[0].Split('+').Select(Enum.Parse<Key>).ToArray();
            // Invariant culture makes "0.5" parse the same whatever the machine's locale.
            Hold(float.Parse(words[1], CultureInfo.InvariantCulture), keys);
        }

        public static void Hold(float seconds, params Key[] keys)
        {
            // Keys are pressed once for the whole span. Callbacks fire only here, when the held
            // set changes, never frame by frame.
            Press(keys);
            // The frame count is the rounded quotient: 0.5 s gives 25 frames of 0.02, while 0 s
            // gives no frame but still applies the key change.
            for (var i = 0; i < Math.Round(seconds / FrameLength); i++)
            {
                Engine.Frame(FrameLength);
            }
        }

        /// <summary>
        /// Hands the keys to the keyboard and, as PlayerInput would with the project's input
        /// actions, to the level's callbacks.
        /// </summary>
        private static void Press(Key[] keys)
        {
            // The old keys are copied before the set is cleared. Without this copy, the comparison
            // below would see no change and send no callbacks.
            var before = Engine.keysHeld.ToArray();
            Engine.keysHeld.Clear();
            Engine.keysHeld.UnionWith(keys);
            // Looked up on every press, so callbacks reach whichever Character is alive now. When
            // none is found, only the keyboard set changes.
            var character = Object.FindObjectOfType<Character>();
            if (character)
            {
                // WASD form a move stick whose rest value is Vector2.zero; Space is the jump
                // button, at rest 0.
                Callback(character.OnMove, Stick(before, Key.W, Key.S, Key.A, Key.D), Stick(keys, Key.W, Key.S, Key.A, Key.D), Vector2.zero);
                Callback(character.OnJump, Button(before, Key.Space), Button(keys, Key.Space), 0f);
            }
            var camera = Object.FindObjectOfType<CameraControl>();
            if (camera)
            {
                // E, Q and F act as buttons and the arrow keys as the aim stick, all sent only if
                // a CameraControl is found.
                Callback(camera.OnRightTrigger, Button(before, Key.E), Button(keys, Key.E), 0f);
                Callback(camera.OnLeftTrigger, Button(before, Key.Q), Button(keys, Key.Q), 0f);
                Callback(camera.OnFocusCamera, Button(before, Key.F), Button(keys, Key.F), 0f);
                Callback(camera.OnMoveAim, Stick(before, Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow),
                    Stick(keys, Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow), Vector2.zero);
            }
        }

        /// <summary>
        /// A held key reads as 1 and a free one as 0, the value a button action gives.
        /// </summary>
        private static float Button(Key[] keys, Key key) => keys.Contains(key) ? 1f : 0f;

        private static Vector2 Stick(Key[] keys, Key up, Key down, Key left, Key right)
        {
            // Opposite keys cancel: A with D gives x = 0.
            var v = new Vector2(Button(keys, right) - Button(keys, left), Button(keys, up) - Button(keys, down));
            // Diagonals are scaled back to length 1. W+D gives (1, 1) with magnitude 1.414,
            // returned as (0.707, 0.707); single keys pass unchanged.
            return v.magnitude > 1f ? new Vector2(v.x / v.magnitude, v.y / v.magnitude) : v;
        }

        // Started and performed when the action leaves rest, performed when it changes, canceled back at rest.
        private static void Callback(Action<InputAction.CallbackContext> callback, object before, object now, object rest)
        {
            // Equals compares the boxed floats and vectors by value, so an unchanged control sends
            // nothing.
            if (Equals(before, now)) return;
            // Pressing Space (0 to 1) sends Started then Performed with 1, and releasing (1 to 0)
            // sends only Canceled with 0. Going from W to W+D sends only Performed, because the
            // stick never passed through rest.
            if (Equals(before, rest)) callback(new InputAction.CallbackContext(InputActionPhase.Started, now));
            callback(new InputAction.CallbackContext(Equals(now, rest) ? InputActionPhase.Canceled : InputActionPhase.Performed, now));
        }

        /// <summary>One line of what a player would see.</summary>
        public static string Describe()
        {
            var scene = SceneManager.GetActiveScene();
            // Starts with the active scene, for example "scene 1 Level".
            var parts = new List<string> { $"scene {scene.buildIndex} {scene.name}" };
            var splash = Object.FindObjectOfType<SplashController>();
            // The splash view is checked before the controls view; with neither active it reports
            // "no view".
            if (splash) parts.Add(splash.splashView.activeSelf ? "view splash" : splash.controlsView.activeSelf ? "view controls" : "no view");
            var character = Object.FindObjectOfType<Character>();
            if (character)
            {
                // Layer 0's state hash is turned back into a name through States; an unmatched
                // hash adds an empty name.
                var hash = character.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                var controller = character.GetComponent<CharacterController>();
                // A disabled CharacterController is shown as "ragdoll". Otherwise the line gives
                // grounded or airborne and then the state name.
                parts.Add($"player {character.transform.position} " + (controller.enabled
                    ? (controller.isGrounded ? "grounded " : "airborne ") + States.FirstOrDefault(s => Animator.StringToHash(s) == hash)
                    : "ragdoll"));
            }
            // Each UI part is added only when FindObjectOfType finds its object.
            var gameplay = Object.FindObjectOfType<GameplayView>();
            if (gameplay) parts.Add("coins " + gameplay.coinsText.text);
            var timer = Object.FindObjectOfType<UITimer>();
            if (timer) parts.Add("timer " + timer.timeText.text);
            var gameOver = Object.FindObjectOfType<GameOverView>();
            if (gameOver) parts.Add($"game over: {gameOver.timer.text}, {gameOver.coins.text}");
            // Parts are joined with " | " in the order added: scene, splash view, player, coins,
            // timer, game over.
            return string.Join(" | ", parts);
        }

        private static void Build(Scene scene, LoadSceneMode mode)
        {
            // Runs once, at the first scene built. Later loads reuse the same Sfx objects.
            if (Sounds.Count == 0)
            {
                foreach (var name in new[] { "Fall", "Land", "Pickup", "Coin", "Charge", "Jump", "BumpWall", "SecondJump", "Drill", "GlideStart", "HoverStart" })
                {
                    Sounds[name] = ScriptableObject.CreateInstance<Sfx>();
                    Sounds[name].name = name;
                    // Each clip is 22050 samples at 44100 Hz, so 0.5 s long and silent.
                    Sounds[name].clip = Clip(name);
                }
            }
            // Only index 0 is the splash; any other index builds the level.
            if (scene.buildIndex == 0) BuildSplash();
            else BuildLevel();
        }

        // Blank clips: there is no art.
        private static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

        private static GameObject Make(string name, Vector3 position, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            // Not keeping the world position, then setting localPosition, means a root object
            // lands exactly at position and a child at that offset from its parent.
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = position;
            return gameObject;
        }

        private static BoxCollider Box(string name, Vector3 center, Vector3 size, bool trigger = false)
        {
            // Boxes are root objects placed at center. The collider is centred on them with the
            // given full size.
            var box = Make(name, center).AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        private static TMP_Text Label(string name, string text, Transform parent)
        {
            // Parented to its view, so a label is switched on and off with it.
            var label = Make(name, Vector3.zero, parent).AddComponent<TMP_Text>();
            label.text = text;
            return label;
        }

        private static void BuildSplash()
        {
            var splash = Make("SplashController", Vector3.zero).AddComponent<SplashController>();
            splash.splashView = Make("SplashView", Vector3.zero);
            splash.controlsView = Make("ControlsView", Vector3.zero);
            // Starting with the controls view off makes Describe report "view splash" first.
            splash.controlsView.SetActive(false);

            var managerObject = Make("SfxManager", Vector3.zero);
            // The AudioSource on the manager's own object is handed to it as the music source.
            var music = managerObject.AddComponent<AudioSource>();
            var manager = managerObject.AddComponent<SfxManager>();
            var pool = ScriptableObject.CreateInstance<AudioEventPool>();
            pool.name = "Level";
            // All the shared Sfx, upcast to AudioEvent, form the single pool, named "Level".
            pool.audioEvents = Sounds.Values.ToArray<AudioEvent>();
            var mixer = new AudioMixer { name = "Mixer" };
            manager.audioPools = new[] { pool };
            manager.sfxMixerGroup = new AudioMixerGroup { name = "Sfx", audioMixer = mixer };
            manager.musicMixerGroup = new AudioMixerGroup { name = "Music", audioMixer = mixer };
            // Sfx.Play reaches this manager through Singleton<SfxManager>.Instance, so the level's
            // sounds rely on it outliving the splash. Singleton's Awake marks its object
            // DontDestroyOnLoad.
            manager._musicSource = music;
        }

        private static void BuildLevel()
        {
            // The start ledge (top at 5), the ground (top at 0) with a pit under the falling
            // platform, and a kill floor far below.
            Box("Ledge", new Vector3(0, 2.5f, 0), new Vector3(20, 5, 20));
            // Ground spans z 0 to 40 and GroundAfterPit z 44 to 80, both with top 0. The Pit
            // between them has its top at -6.
            Box("Ground", new Vector3(0, -0.5f, 20), new Vector3(30, 1, 40));
            Box("Pit", new Vector3(0, -6.5f, 42), new Vector3(30, 1, 4));
            Box("GroundAfterPit", new Vector3(0, -0.5f, 62), new Vector3(30, 1, 36));
            // The kill floor's top is at -30, 300 wide, under the whole course.
            Box("KillFloor", new Vector3(0, -30.5f, 40), new Vector3(300, 1, 300)).gameObject.AddComponent<RestartLevelOnCollision>();
            Box("Wall", new Vector3(5.5f, 3, 22.5f), new Vector3(1, 6, 15));
            // The only box put on the Drillable layer, across from the plain Wall, at z 24 to 30.
            Box("DrillableWall", new Vector3(-5.5f, 3, 27), new Vector3(1, 6, 6)).gameObject.layer = LayerMask.NameToLayer("Drillable");

            var freeLook = Make("FreeLook", Vector3.zero);
            var rig = freeLook.AddComponent<CinemachineFreeLook>();
            // The rig's transform serves as the character's cam below.
            freeLook.AddComponent<CameraControl>().freeLookCamera = rig;

            // Starts one unit above the ledge's top of 5.
            var player = Make("Player", new Vector3(0, 6, 0));
            player.layer = LayerMask.NameToLayer("Player");
            player.AddComponent<CharacterController>();
            var gfx = Make("Gfx", Vector3.zero, player.transform);
            var animator = Make("Model", Vector3.zero, gfx.transform).AddComponent<Animator>();
            // One 0.5 s clip per entry of States, in that order.
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = States.Select(s => new AnimationClip { name = s, length = 0.5f }).ToArray()
            };
            // Bone names are the joints that ability pieces name as parentJointName: feet for
            // boots, right hand for the drill, spine for wings and propeller.
            var bones = new[] { ("Hips", 0f, 0f), ("Spine", 0f, 0.5f), ("LeftFoot", -0.2f, -0.85f), ("RightFoot", 0.2f, -0.85f), ("RightHand", 0.5f, 0.1f) };
            foreach (var (name, x, y) in bones)
            {
                var bone = Make(name, new Vector3(x, y, 0), animator.transform);
                // Bones share the player's layer. Each gets a small box collider and a kinematic
                // Rigidbody.
                bone.layer = player.layer;
                bone.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
                bone.AddComponent<Rigidbody>().isKinematic = true;
            }
            var character = player.AddComponent<Character>();
            character.cam = freeLook.transform;
            character.gfx = gfx.transform;
            character.animator = animator;
            // No abilities at start; they come only from the items below.
            character.initialAbilities = new Ability[0];
            character.fallSfx = Sounds["Fall"];
            character.landSfx = Sounds["Land"];

            Make("GameSession", Vector3.zero).AddComponent<GameSession>();
            var gameplay = Make("GameplayView", Vector3.zero).AddComponent<GameplayView>();
            gameplay.coinsText = Label("CoinsLabel", "0", gameplay.transform);
            var timer = Make("UITimer", Vector3.zero).AddComponent<UITimer>();
            timer.timeText = Label("TimerLabel", "00:00", timer.transform);
            var gameOver = Make("GameOverView", Vector3.zero).AddComponent<GameOverView>();
            gameOver.timer = Label("TimeLabel", "", gameOver.transform);
            gameOver.coins = Label("CoinsLabel", "", gameOver.transform);
            // Off until the goal is reached.
            gameOver.gameObject.SetActive(false);

            for (var i = 0; i < 2; i++)
            {
                // Coins at z 13 and 15.
                var coin = Item("Coin" + (i + 1), 13 + 2 * i, null, Sounds["Coin"]);
                // Item gives each item a new UnityEvent, so the Coin listener must be added after
                // Item returns or it would be lost.
                coin.onCollect.AddListener(coin.gameObject.AddComponent<Coin>().Collect);
            }
            var boots = Ability<BootsAbility>(AbilityType.Boots, ("BootPiece", "LeftFoot"), ("BootPiece", "RightFoot"));
            // Both boots share AbilityType.Boots.
            var doubleJumpBoots = Ability<BootsDoubleJumpAbility>(AbilityType.Boots, ("WingedBootPiece", "LeftFoot"), ("WingedBootPiece", "RightFoot"));
            doubleJumpBoots.secondJumpSfx = Sounds["SecondJump"];
            foreach (var b in new[] { boots, doubleJumpBoots })
            {
                b.chargeSfx = Sounds["Charge"];
                b.jumpSfx = Sounds["Jump"];
                b.bumpWallSfx = Sounds["BumpWall"];
            }
            var drill = Ability<DrillAbility>(AbilityType.Drill, ("DrillPiece", "RightHand"));
            drill.drillSfx = Sounds["Drill"];
            var glide = Ability<GlideAbility>(AbilityType.Glide, ("WingsPiece", "Spine"));
            glide.glideSpeed = 10f;
            glide.startUseSfx = Sounds["GlideStart"];
            // The loop clips are plain clips, not Sfx, so they are not in the SfxManager pool.
            glide.loopSfx = Clip("GlideLoop");
            var hover = Ability<HoverAbility>(AbilityType.Hover, ("PropellerPiece", "Spine"));
            hover.startUseSfx = Sounds["HoverStart"];
            hover.loopSfx = Clip("HoverLoop");
            var abilities = new Ability[] { boots, doubleJumpBoots, drill, glide, hover };
            for (var i = 0; i < abilities.Length; i++)
            {
                // Items sit at z 18, 22, 26, 30 and 34, before the pit, named for example
                // "BootsDoubleJumpItem".
                Item(abilities[i].name + "Item", 18 + 4 * i, abilities[i], Sounds["Pickup"]);
            }

            // With centre -0.25 and height 0.5, its top is 0, level with the ground, filling the
            // gap over the pit at z 40 to 44.
            var platform = Make("FallingPlatform", new Vector3(0, -0.25f, 42));
            platform.AddComponent<BoxCollider>().size = new Vector3(30, 0.5f, 4);
            var platformTrigger = platform.AddComponent<BoxCollider>();
            // The trigger is lifted 0.5 above the solid box, covering 0 to 0.5 in world height, so
            // standing on the platform is inside it.
            platformTrigger.center = new Vector3(0, 0.5f, 0);
            platformTrigger.size = new Vector3(30, 0.5f, 4);
            platformTrigger.isTrigger = true;
            platform.AddComponent<Rigidbody>().isKinematic = true;
            platform.AddComponent<PlatformCollision>();

            var restart = Make("RestartLevelWithButton", Vector3.zero).AddComponent<RestartLevelWithButton>();
            // Private fields are set by name. A name that does not match makes GetField give null,
            // and SetValue then throws.
            Serialize(restart, "player", player.transform);
            Serialize(restart, "keyRestart", Key.R);
            // Digit1 goes back to z 12, Digit2 to z 48 just past the pit, both at height 1; R
            // restarts the level.
            Serialize(restart, "keyCheckpoints", new[]
            {
                new RestartLevelWithButton.KeyCheckpoint { key = Key.Digit1, checkpoint = Make("Checkpoint1", new Vector3(0, 1, 12)).transform },
                new RestartLevelWithButton.KeyCheckpoint { key = Key.Digit2, checkpoint = Make("Checkpoint2", new Vector3(0, 1, 48)).transform }
            });

            // A trigger across the course at z 75 that opens the game-over view.
            Box("Goal", new Vector3(0, 1, 75), new Vector3(30, 2, 1), true).gameObject.AddComponent<GameOverTrigger>().gameOverView = gameOver;
        }

        private static Item Item(string name, float z, Ability ability, Sfx pickupSfx)
        {
            // Each item is a 1 by 2 by 1 trigger standing on the ground at the given z.
            var item = Box(name, new Vector3(0, 1, z), new Vector3(1, 2, 1), true).gameObject.AddComponent<Item>();
            item.ability = ability;
            item.pickupSfx = pickupSfx;
            item.onCollect = new UnityEvent();
            return item;
        }

        private static T Ability<T>(AbilityType type, params (string prefab, string joint)[] pieces) where T : Ability
        {
            var ability = ScriptableObject.CreateInstance<T>();
            // BootsDoubleJumpAbility is named "BootsDoubleJump", which Item then extends with
            // "Item".
            ability.name = typeof(T).Name.Replace("Ability", "");
            ability.type = type;
            ability.pieces = pieces.Select(p => new PiecePlacement { prefab = Prefab(p.prefab), parentJointName = p.joint }).ToArray();
            return ability;
        }

        // A blank placeholder prefab: there is no art.
        private static GameObject Prefab(string name)
        {
            // The first request creates the object and puts it under Resources "Pieces", which
            // takes it out of the scene. Later requests return the cached one.
            if (!Prefabs.ContainsKey(name))
            {
                Prefabs[name] = new GameObject(name);
                Engine.AddResource("Pieces", Prefabs[name]);
            }
            return Prefabs[name];
        }

        // Sets a private [SerializeField] field, as loading the scene would.
        private static void Serialize(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
