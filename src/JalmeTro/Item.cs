/*
 * A pickup that reacts only to colliders carrying a Character. It grants its optional ability
 * (replacing one of the same type), fires onCollect, plays its sound and destroys itself, so it
 * acts once.
 */
using JalmeTro;
using JalmeTro.Model.Audio;
using UnityEngine;
using UnityEngine.Events;

namespace JalmeTro
{
    public class Item : MonoBehaviour
    {
        public Ability ability;
        public Sfx pickupSfx;
        public UnityEvent onCollect;

        private void OnTriggerEnter(Collider other)
        {
            var character = other.GetComponent<Character>();
            if (character)
            {
                if (ability)
                {
                    character.AddAbility(ability);
                }
                onCollect.Invoke();
                pickupSfx.Play();
                Destroy(gameObject);
            }
        }
    }
}
