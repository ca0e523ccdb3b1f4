/*
 * Gives boots a second jump in mid-air. It fires once per airborne stretch, on a fresh jump press
 * while falling, and adds upward velocity. From the next update until landing, horizontal movement
 * is locked to the direction the character faced at that moment.
 */
using JalmeTro.Model.Audio;
using UnityEngine;

namespace JalmeTro.Model
{
	[CreateAssetMenu(menuName = "Ability/Double Jump Boots")]
	public class BootsDoubleJumpAbility : BootsAbility
	{
		[SerializeField] public Sfx secondJumpSfx;
		[SerializeField] public float secondJumpHeight = 2.4f;
		private bool _jumped;
		/// <summary>
		/// Starts true so that a jump button already held on the first update does not count as a
		/// fresh press.
		/// </summary>
		private bool _wasPressed = true;
		
		public override void UpdateAbility(ref Vector3 move, ref CharacterAnimation anim)
		{
			base.UpdateAbility(ref move, ref anim);
			var gravity = _character.Gravity;
			var inputJumpPressed = _character.InputActionJump && !_wasPressed;
			var prev = _jumped;
			if (!_jumped && !_character.Grounded && _character.Velocity.y < 0 && inputJumpPressed)
			{
				// Upward gain is sqrt(height * -3 * gravity); with gravity -9.81 and height 2.4
				// that is sqrt(70.6), about 8.4.
				_character.Velocity += new Vector3(0, Mathf.Sqrt(secondJumpHeight * -3.0f * gravity));
				_jumped = true;
				anim = CharacterAnimation.Jumping;
				_jumpDirection = _character.InputDirection.magnitude > 0.1f ? Quaternion.Euler(0f, _character.TargetAngle, 0f) * Vector3.forward : Vector3.zero;
				secondJumpSfx.Play();
				anim = CharacterAnimation.ChargingJump;
			}

			// prev holds _jumped from before this update, so the locked direction takes over only
			// from the update after the jump begins.
			if (_jumped && prev && !_character.Grounded)
			{
				anim = CharacterAnimation.Jumping;
				move = _jumpDirection;
			} else if (_character.Grounded && prev)
			{
				_jumped = false;
			}

			_wasPressed = _character.InputActionJump;
		}
	}
}
