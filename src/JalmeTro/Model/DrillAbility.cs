/*
 * Lets an airborne character bore through objects on the Drillable layer. When it is touching
 * something sideways, a 2-unit raycast along -movement picks the target. A timed sequence then
 * waits, destroys the target's object and pushes the character through. The state, the target
 * collider and the push vector persist across updates, and Reset returns the ability to idle.
 */
using JalmeTro.Model.Audio;
using JalmeTro.Util.Components;
using UnityEngine;

namespace JalmeTro.Model
{
	[CreateAssetMenu(menuName = "Ability/Drill")]
	public class DrillAbility : Ability
	{
		private State _state;
		private Collider _drilledCollider;
		private Vector3 _drillMoveSpeed;
		private float _timeToChange;
		[SerializeField] public Sfx drillSfx;
		public override void Initialize(Character character)
		{
			base.Initialize(character);
			InstantiatePieces();
			// The first instantiated piece stays hidden until a drill sequence starts.
			_pieceInstances[0].SetActive(false);
		}

		public override void Reset()
		{
			_state = State.None;
		}

		public override void UpdateAbility(ref Vector3 movement, ref CharacterAnimation anim)
		{
			switch (_state)
			{
				case State.None:
					if (!_character.Grounded && (_character.Controller.collisionFlags & CollisionFlags.Sides) != 0)
					{
						var rayLength = 2f;
						// The same -movement vector is stored as the push that replaces movement
						// in the later phases.
						if (Physics.Raycast(_character.transform.position, -movement, out var hit, rayLength, LayerMask.GetMask("Drillable")))
						{
							_drilledCollider = hit.collider;
							anim = CharacterAnimation.Drilling;
							_state = State.MiniWait;
							_drillMoveSpeed = -movement;
							_pieceInstances[0].SetActive(true);
							// Timeline: a 0.2 s wait, 0.8 s of animation before the object is
							// destroyed, then 1 s of pushing through, about 2 s in total.
							_timeToChange = Time.time + 0.2f;
						}
					}

					break;
				case State.MiniWait:
					if (Time.time > _timeToChange)
					{
						_state = State.Animating;
						_timeToChange = Time.time + 0.8f;
					}

					break;
				case State.Animating:
					anim = CharacterAnimation.Drilling;
					// Clearing velocity stops any fall while the animation plays; movement ends up
					// as the stored push vector.
					_character.Velocity = Vector3.zero;
					movement = Vector3.zero;
					movement = _drillMoveSpeed;
					if (Time.time > _timeToChange)
					{
						Destroy(_drilledCollider.gameObject);
						_state = State.Drilling;
						_pieceInstances[0].SetActive(true);
						_timeToChange = Time.time + 1f;
						drillSfx.Play();
					}

					break;
				case State.Drilling:
					movement = _drillMoveSpeed;
					// Velocity is replaced each frame by a small gravity-scaled term, e.g. -9.81 *
					// 0.8 * 0.016 ≈ -0.13 at 60 fps, so the character barely sinks while pushing.
					_character.Velocity = new Vector3(0f, _character.Gravity * 0.8f * Time.deltaTime, 0f);
					if (Time.time > _timeToChange)
					{
						_state = State.None;
						_pieceInstances[0].SetActive(false);
					}
					else
					{
						anim = CharacterAnimation.Drilling;
					}

					break;
			}
		}

		private enum State
		{
			None,
			MiniWait,
			Animating,
			Drilling
		}
	}
}
