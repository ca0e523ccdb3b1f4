/*
 * Defines abilities as ScriptableObject assets, plus a charged-jump ability built on them.
 * Character calls Initialize when an ability is added, UpdateAbility on each physics step so it
 * can rewrite the move vector and animation state, and Deactivate or Reset when it is removed or
 * the ragdoll ends. An ability may attach prefab pieces to named joints of the character, and
 * these are destroyed on deactivation.
 */
using System;
using UnityEngine;
using System.Linq;
using JalmeTro.Model.Audio;

namespace JalmeTro
{
[Serializable]
public class PiecePlacement
{
    public GameObject prefab;
    public string parentJointName;
}

public abstract class Ability : ScriptableObject
{
    public AbilityType type;
    public PiecePlacement[] pieces;

    protected Character _character;
    protected GameObject[] _pieceInstances;
    public virtual void Initialize(Character character)
    {
        _character = character;
    }

    public virtual void Deactivate(Character character)
    {
        Reset();
        DestroyInstantiatedPieces();
        _character = null;
    }

    public virtual void UpdateAbility(ref Vector3 movement, ref CharacterAnimation anim) {}

    public virtual void Reset() { }
        

    /// <summary>
    /// Finds each placement's joint by name among the character's transforms, its own included;
    /// First throws if no name matches. Each piece gets an identity local transform so it sits
    /// exactly on its joint.
    /// </summary>
    protected GameObject[] InstantiatePieces()
    {
        _pieceInstances = new GameObject[pieces.Length];
        int i = 0;
        foreach (var placement in pieces)
        {
            var parent = _character.GetComponentsInChildren<Transform>().First((t) => t.name == placement.parentJointName);
            var instance = Instantiate(placement.prefab, parent);
            
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            _pieceInstances[i] = instance;
            i++;
        }

        return _pieceInstances;
    }

    protected void DestroyInstantiatedPieces()
    {
        if (_pieceInstances == null) return;
        foreach (var piece in _pieceInstances)
        {
            Destroy(piece);
        }

        _pieceInstances = null;
    }
}

/// <summary>
/// Holding jump while grounded charges the jump and releasing it jumps. Longer holds, up to
/// timeForMaxJumpHeight seconds, jump higher, and the horizontal direction is locked at takeoff.
/// </summary>
[CreateAssetMenu(menuName = "Ability/Boots")]
public class BootsAbility : Ability
{
    public float minJumpHeight = 0.5f;
    public float maxJumpHeight = 2.4f;
    public float timeForMaxJumpHeight = 2f;
    public Sfx chargeSfx;
    public Sfx jumpSfx;
    public Sfx bumpWallSfx;

    private float _previousHeight;
    private bool _chargingJump;
    private float _jumpStartTime;
    private bool _jumped;
    protected Vector3 _jumpDirection;

    public override void Initialize(Character character)
    {
        base.Initialize(character);
        InstantiatePieces();
    }

    public override void Reset()
    {
        _previousHeight = 0f;
        _chargingJump = false;
        _jumpStartTime = 0f;
        _jumped = false;
        _jumpDirection = Vector3.zero;
    }

    public override void UpdateAbility(ref Vector3 move, ref CharacterAnimation anim)
    {
        // During a boots jump, a side contact in the last Move reverses the horizontal jump
        // direction, so the character bounces off walls.
        if (_jumped && (_character.Controller.collisionFlags & CollisionFlags.Sides) != 0)
        {
            _jumpDirection.x *= -1f;
            _jumpDirection.z *= -1f;
            bumpWallSfx.Play();
        }
        
        var gravity = _character.Gravity;
        var actionJump = _character.InputActionJump;
        // Captured before this step's takeoff, so the landing check below does not clear a jump
        // started while still on the ground.
        var lastJumped = _jumped;
        if (_chargingJump)
        {
            anim = CharacterAnimation.ChargingJump;

            if (!_character.Grounded)
            {
                anim = CharacterAnimation.Jumping;
            }
            
            // check if action jump is released
            else if (!actionJump)
            {
                // Hold time is normalised to 0..1 and mapped linearly to a height. With the
                // defaults and gravity -9.81, a 1 s hold gives 0.5, so the height is 0.5 + 0.5 ×
                // 1.9 = 1.45 and the upward speed is sqrt(1.45 × 3 × 9.81) ≈ 6.5. Gravity is
                // negative, so the value under the root is positive.
                var pressedTime = Mathf.Clamp(Time.time - _jumpStartTime, 0, timeForMaxJumpHeight) / timeForMaxJumpHeight;
                var height = Map(pressedTime, 0f, 1f, minJumpHeight, maxJumpHeight);
                _character.Velocity += new Vector3(0, Mathf.Sqrt(height * -3f * gravity));
                _chargingJump = false;
                _character.enableMovement = true;
                _jumped = true;
                anim = CharacterAnimation.Jumping;
                if (_character.InputDirection.magnitude > 0.1f)
                {
                    _jumpDirection = Quaternion.Euler(0f, _character.TargetAngle, 0f) * Vector3.forward;
                }
                else
                {
                    _jumpDirection = Vector3.zero;
                }

                jumpSfx.Play();
            }
        }
        else
        {
            // start charging the jump
            if (actionJump && _character.Grounded)
            {
                _jumpStartTime = Time.time;
                _chargingJump = true;
                _character.enableMovement = false;
                anim = CharacterAnimation.ChargingJump;
                chargeSfx.Play();
            }
        }

        // While airborne after a boots jump, the ground move is replaced by the locked jump
        // direction (zero with no stick input). The flag clears on the first grounded step after
        // takeoff.
        if (_jumped && !_character.Grounded)
        {
            move = _jumpDirection;
        }
        else if (_character.Grounded && lastJumped)
        {
            _jumped = false;
        }
    }

    /// <summary>
    /// Linear remap of x from one range to another; in_min must differ from in_max.
    /// </summary>
    float Map(float x, float in_min, float in_max, float out_min, float out_max)
    {
        return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
    }
}
}
