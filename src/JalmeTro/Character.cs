/*
 * Moves the player with a CharacterController on each physics step, using input stored by the
 * OnMove and OnJump callbacks. Each step works out a base move and animation state, lets every
 * ability rewrite them, applies the move, and then SetAnimation cross-fades the animator.
 * Abilities are kept one per AbilityType. Landing faster than fallFloorVelocity switches to a
 * ragdoll, which turns off the controller and animator until the body settles and the player gives
 * input.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalmeTro.Model.Audio;
using JalmeTro.Util;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JalmeTro
{
    public class Character : MonoBehaviour
    {
        public Transform cam;
        public Transform gfx;
        public Animator animator;
        public Ability[] initialAbilities;
        public Sfx fallSfx;
        public Sfx landSfx;

        [Header("Movement")] 
        public float speed = 6f;
        public float turnSmoothTime = 0.1f;
        public float gravityMultiplier = 1f;
        [Tooltip("Velocity to change animation to lying on floor when hitting ground.")]
        public float fallFloorVelocity = -8f;
        
        public CharacterController Controller => _controller;
        private CharacterController _controller;
        private Dictionary<AbilityType, Ability> _abilities = new Dictionary<AbilityType, Ability>();
        private CharacterAnimation _lastAnim;

        [System.NonSerialized]
        public bool enableMovement = true;
        private bool _groundedPlayer;
        public bool Grounded => _controller.isGrounded;
        private Vector3 _playerVelocity;
        public float Gravity => Physics.gravity.y * gravityMultiplier;

        private float _turnSmoothVelocity;
        private float _targetAngle;
        public bool InputActionJump { get; private set; }
        public Vector3 InputDirection { get; private set; }
        public Vector3 Velocity { get => _playerVelocity;
            set => _playerVelocity = value;
        }
        public float TargetAngle { get => _targetAngle;
            set => _targetAngle = value;
        }
        private float _timeToEnableWalk;
        private Rigidbody[] _ragdollBodies;
        private bool _ragdollEnabled;

        private void Start()
        {
            _controller = gameObject.GetComponent<CharacterController>();
            foreach (var ability in initialAbilities)
            {
                AddAbility(ability);
            }

            // Inactive bodies are included and made kinematic at once; the first one found is the
            // body tracked while ragdolled.
            _ragdollBodies = animator.GetComponentsInChildren<Rigidbody>(true);
            EnableRagdoll(false);
        }

        private void FixedUpdate()
        {
            // skip update if ragdoll is enabled
            if (_ragdollEnabled)
            {
                RagdollUpdate();
                return; 
            }
            
            // LyingOnFloor carries over between steps until RagdollUpdate sets Standing; otherwise
            // each step starts from Standing.
            var animState = _lastAnim == CharacterAnimation.LyingOnFloor ? _lastAnim : CharacterAnimation.Standing;
            if (_controller.isGrounded && _playerVelocity.y < 0)
            {
                // Landing speed is checked before the vertical velocity is zeroed. Hitting the
                // ground at -10 with the default -8 threshold knocks the character down.
                if (_playerVelocity.y < fallFloorVelocity)
                {
                    animState = CharacterAnimation.LyingOnFloor;
                }
                _playerVelocity.y = 0f;
            }
            else if (!_controller.isGrounded)
            {
                animState = CharacterAnimation.Jumping;
            }

            var direction = InputDirection;
            var move = Vector3.zero;
            // Turning is smoothed toward the last target angle on every step, even when no new
            // input arrives.
            var angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, _targetAngle, ref _turnSmoothVelocity, turnSmoothTime);
            transform.rotation = Quaternion.Euler(0f, angle, 0f);
            
            // do movement
            if (_controller.isGrounded && direction.magnitude >= 0.1f)
            {
                // The input angle is taken relative to the camera yaw, so right input (1,0,0) with
                // the camera at 0 gives 90 degrees.
                _targetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + cam.eulerAngles.y;

                if (enableMovement && AnimationCanMove())
                {
                    move = Quaternion.Euler(0f, _targetAngle, 0f) * Vector3.forward;
                    animState = CharacterAnimation.Walking;
                }
            }

            // apply gravity
            _playerVelocity.y += Gravity * Time.fixedDeltaTime;

            // Abilities run after the base move and gravity, so they can override both the move
            // vector and the animation state; when several change them, the later one in the
            // dictionary's enumeration wins.
            foreach (var ability in _abilities.Values)
            {
                ability.UpdateAbility(ref move, ref animState);
            }

            // Horizontal input is scaled by speed, while the velocity carries gravity and jumps.
            // Gravity keeps building even on the ground, which leaves a small downward move each
            // step after the reset above.
            _controller.Move((move * speed + _playerVelocity) * Time.fixedDeltaTime);
            SetAnimation(animState);
        }

        private void RagdollUpdate()
        {
            // The ragdoll counts as still once this body moves slower than 0.15 units per second.
            var velocity = _ragdollBodies[0].velocity;

            // disable ragdoll if the character is still
            // and user is moving or trying to jump
            if (velocity.magnitude < 0.15f)
            {
                if (InputDirection.magnitude >= 0.1f || InputActionJump)
                {
                    SetAnimation(CharacterAnimation.Standing);
                    EnableRagdoll(false);
                }
            }
        }

        public void OnMove(InputAction.CallbackContext context)
        {
            var direction = context.ReadValue<Vector2>();
            // Only the stronger stick axis is kept, so movement is four-way: (0.6, 0.8) becomes
            // (0, 0, 0.8), and ties go to z.
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            {
                InputDirection = new Vector3(direction.x, 0, 0);
            }
            else
            {
                InputDirection = new Vector3(0, 0, direction.y);
            }
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            // True while the jump button is held; BootsAbility acts on its release.
            InputActionJump = context.ReadValueAsButton();
        }

        private bool AnimationCanMove()
        {
            // Walking is blocked for 0.3 s after a landing and while layer 0 plays the JumpMiddle
            // state.
            var enableWalk = Time.time > _timeToEnableWalk;
            return enableWalk && animator.GetCurrentAnimatorStateInfo(0).shortNameHash != Animator.StringToHash("JumpMiddle");
        }

        private void SetAnimation(CharacterAnimation anim)
        {
            // Runs only when the state changes, and first forces any DOTween tweens on gfx to
            // complete.
            if (anim != _lastAnim)
            {
                gfx.DOKill(true);
                switch (_lastAnim)
                {
                    case CharacterAnimation.ChargingJump: break;
                    case CharacterAnimation.Jumping: break;
                    case CharacterAnimation.LyingOnFloor: break;
                }

                switch (anim)
                {
                    case CharacterAnimation.Standing:
                        // Standing right after Jumping counts as a landing: it plays JumpEnd and
                        // the landing sound, and delays walking.
                        if (_lastAnim == CharacterAnimation.Jumping)
                        {
                            animator.CrossFade("JumpEnd", 0.2f);
                            landSfx.Play();
                            _timeToEnableWalk = Time.time + 0.3f;
                        }
                        else
                        {
                            animator.CrossFade("Idle", 0.2f);
                        }

                        break;
                    case CharacterAnimation.Walking: animator.CrossFade("Walk", 0.2f);
                        break;
                    case CharacterAnimation.ChargingJump: animator.CrossFade("ChargingJump", 0.2f);
                        break;
                    case CharacterAnimation.Jumping: animator.CrossFade("JumpStart", 0.2f);
                        break;
                    // LyingOnFloor has no clip; the ragdoll takes over instead.
                    case CharacterAnimation.LyingOnFloor:
                        fallSfx.Play();
                        EnableRagdoll(true);
                        break;
                    case CharacterAnimation.Drilling: animator.CrossFade("ChargeAttack", 0.2f);
                        break;
                }

                _lastAnim = anim;
            }
        }

        public void AddAbility(Ability ability)
        {
            // An ability of the same type is deactivated first, which destroys its pieces. The new
            // one is always initialized, even when it is the same instance.
            if (_abilities.ContainsKey(ability.type))
            {
                _abilities[ability.type].Deactivate(this);
                _abilities[ability.type] = ability;
            }
            else
            {
                _abilities.Add(ability.type, ability);
            }
            ability.Initialize(this);
        }

        public void RemoveAbility(AbilityType type)
        {
            if (_abilities.ContainsKey(type))
            {
                _abilities[type].Deactivate(this);
                _abilities.Remove(type);
            }
        }

        public void RemoveAllAbilities()
        {
            foreach (var ability in _abilities.Values)
            {
                ability.Deactivate(this);
            }
            _abilities.Clear();
        }

        public void EnableRagdoll(bool enable)
        {
            // Only when leaving the ragdoll: the root moves onto the tracked body, raised by half
            // the controller height, vertical speed is cleared, and every ability's state is
            // reset.
            if (_ragdollEnabled != enable && !enable)
            {
                // move to animation position
                transform.position = _ragdollBodies[0].position + new Vector3(0f, _controller.height / 2f, 0);
                _playerVelocity.y = 0f;

                foreach (var ability in _abilities.Values)
                {
                    ability.Reset();
                }
            }
            _ragdollEnabled = enable;
            // Tween offsets on gfx are cleared whether the ragdoll turns on or off.
            gfx.DOKill(true);
            gfx.transform.localScale = Vector3.one;
            gfx.transform.localPosition = Vector3.zero;

            foreach (var body in _ragdollBodies)
            {
                // Bodies simulate only while ragdolled; the controller and animator run only while
                // not.
                body.isKinematic = !enable;
            }

            _controller.enabled = !enable;
            animator.enabled = !enable;
        }
    }
}
