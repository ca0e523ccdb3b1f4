/*
 * Turns a fall into a glide. Once the character has risen while airborne and then stops rising,
 * holding jump starts gliding. Gliding overrides velocity with a scaled gravity term, steers by
 * camera-relative input and plays a looping sound. Releasing jump or landing ends the glide. The
 * loop runs on an AudioSource added to the character in Initialize and destroyed in Deactivate.
 */
using JalmeTro.Model.Audio;
using UnityEngine;

namespace JalmeTro.Model
{
	[CreateAssetMenu(menuName = "Ability/Glide")]
	public class GlideAbility : Ability
	{
		/// <summary>
		/// Scales gravity for the glide's vertical velocity; at the default of zero the character
		/// does not sink at all.
		/// </summary>
		public float glideSpeed = 0f;
		public float turnSmoothTime = 0.1f;
		[SerializeField] public Sfx startUseSfx;
		[SerializeField] public AudioClip loopSfx;
		
		private bool _gliding = false;
		/// <summary>
		/// Set on any airborne update with upward velocity, and cleared only when a glide ends or
		/// on Reset.
		/// </summary>
		private bool _wasGoingUp = false;
		private float _turnSmoothVelocity;
		private AudioSource _loopAudioSource;

		public override void Initialize(Character character)
		{
			_loopAudioSource = character.gameObject.AddComponent<AudioSource>();
			_loopAudioSource.clip = loopSfx;
			_loopAudioSource.loop = true;
			base.Initialize(character);
		}

		public override void Deactivate(Character character)
		{
			Destroy(_loopAudioSource);
			base.Deactivate(character);
			_loopAudioSource = null;
		}

		public override void Reset()
		{
			_gliding = false;
			_wasGoingUp = false;
			_turnSmoothVelocity = 0.0f;
			_loopAudioSource.Stop();
			DestroyInstantiatedPieces();
		}
		
		public override void UpdateAbility(ref Vector3 movement, ref CharacterAnimation anim)
		{
			if (_gliding == false)
			{
				if (_character.Grounded == false)
				{
					if (_character.Velocity.y > 0.0f)
					{
						_wasGoingUp = true;
					}
					else if (_wasGoingUp && _character.InputActionJump)
					{
						// Start gliding here
						_gliding = true;
						startUseSfx.Play();
						// The loop begins 0.68 s after the one-shot start sound is triggered.
						_loopAudioSource.PlayDelayed(0.68f);
						InstantiatePieces();
					}
				}
			}
			else
			{
				if (_character.Grounded || _character.InputActionJump == false)
				{
					// Finish gliding
					_gliding = false;
					_wasGoingUp = false;
					_loopAudioSource.Stop();
					DestroyInstantiatedPieces();
				}
				else
				{
					// With gravity -9.81, glideSpeed 0.5 and 60 fps, vertical velocity is about
					// -0.08 and horizontal velocity is dropped.
					_character.Velocity = new Vector3(0.0f, _character.Gravity * glideSpeed * Time.deltaTime, 0.0f);
					
					// Rotate the character to look where they're trying to go
					var angle = Mathf.SmoothDampAngle(_character.transform.eulerAngles.y, _character.TargetAngle, ref _turnSmoothVelocity,
						turnSmoothTime);
					// The rotation eases toward the TargetAngle set on the previous update, taking
					// roughly turnSmoothTime seconds to settle.
					_character.transform.rotation = Quaternion.Euler(0.0f, angle, 0.0f);
			
					var inputDirection = _character.InputDirection;
					// Atan2(x, z) gives the input heading in degrees, with forward as 0, and the
					// camera yaw makes it camera-relative; input (1,0) with yaw 30 gives 120. With
					// no input, Atan2(0,0) is 0, so movement still points along the camera's yaw.
					_character.TargetAngle = Mathf.Atan2(inputDirection.x, inputDirection.z) * Mathf.Rad2Deg + _character.cam.eulerAngles.y;
					// Reset movement so it only stores input-based movement information
					movement = Quaternion.Euler(0.0f, _character.TargetAngle, 0.0f) * Vector3.forward;
					
					anim = CharacterAnimation.Hovering;
				}
			}
		}
	}
}
