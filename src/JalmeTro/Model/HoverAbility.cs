/*
 * Holds the character still in mid-air for a limited time. Hovering starts automatically once the
 * character has moved upward while airborne and then stops rising. While hovering, velocity is
 * zeroed each update and input turns the character and steers movement relative to the camera. It
 * ends on landing or after timeToHover seconds, and a looping sound on an AudioSource added in
 * Initialize plays throughout.
 */
using JalmeTro.Model.Audio;
using UnityEngine;

namespace JalmeTro.Model
{
	[CreateAssetMenu(menuName = "Ability/Hover")]
	public class HoverAbility : Ability
	{
		[SerializeField] public Sfx startUseSfx;
		[SerializeField] public AudioClip loopSfx;
		public float turnSmoothTime = 0.1f;
		/// <summary>
		/// Seconds a hover lasts before ending on its own, measured from _startTime.
		/// </summary>
		public float timeToHover = 2f;
		/// <summary>
		/// Cleared only when a hover ends or on Reset.
		/// </summary>
		private bool _wasGoingUp = false;
		private bool _hovering = false;
		private float _startTime = 0f;
		private float _turnSmoothVelocity;
		private AudioSource _loopAudioSource;

		public override void Initialize(Character character)
		{ 
			base.Initialize(character);
			_loopAudioSource = character.gameObject.AddComponent<AudioSource>();
			_loopAudioSource.clip = loopSfx;
			_loopAudioSource.loop = true;
			// Pieces are created once here and stay for the ability's lifetime; the glide instead
			// creates and destroys them on each use.
			InstantiatePieces();
		}

		public override void Deactivate(Character character)
		{
			Destroy(_loopAudioSource);
			base.Deactivate(character);
			_loopAudioSource = null;
		}

		public override void Reset()
		{
			_wasGoingUp = false;
			_hovering = false;
			_startTime = 0f;
			_turnSmoothVelocity = 0.0f;
			_loopAudioSource.Stop();
		}
		
		public override void UpdateAbility(ref Vector3 movement, ref CharacterAnimation anim)
		{
			if (_hovering == false)
			{
				if (_character.Grounded == false)
				{
					if (_character.Velocity.y > 0.0f)
					{
						_wasGoingUp = true;
					}
					else if (_wasGoingUp)
					{
						// Start hovering here
						_hovering = true;
						_startTime = Time.time;
						startUseSfx.Play();
						_loopAudioSource.Play();
					}
				}
			}
			else
			{
				// With the default of 2, a hover that began at time 10.0 ends on the first update
				// after 12.0.
				if (_character.Grounded || (Time.time - _startTime) > timeToHover)
				{
					_hovering = false;
					_wasGoingUp = false;
					_loopAudioSource.Stop();
				}
				else
				{
					// Zeroing velocity every update cancels gravity, so the character stays at the
					// height where the hover began.
					_character.Velocity = Vector3.zero;
				
					// Rotate the character to look where they're trying to go
					var angle = Mathf.SmoothDampAngle(_character.transform.eulerAngles.y, _character.TargetAngle, ref _turnSmoothVelocity,
						turnSmoothTime);
					_character.transform.rotation = Quaternion.Euler(0.0f, angle, 0.0f);
			
					var inputDirection = _character.InputDirection;
					// Camera-relative heading from input; input (1,0) with camera yaw 30 gives
					// 120, and no input gives the camera yaw itself.
					_character.TargetAngle = Mathf.Atan2(inputDirection.x, inputDirection.z) * Mathf.Rad2Deg + _character.cam.eulerAngles.y;
					// Reset movement so it only stores input-based movement information
					movement = Quaternion.Euler(0.0f, _character.TargetAngle, 0.0f) * Vector3.forward;
					
					anim = CharacterAnimation.Hovering;
				}
			}
		}
	}
}
