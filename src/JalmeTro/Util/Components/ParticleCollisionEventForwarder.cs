using System;
using UnityEngine;

namespace JalmeTro.Util.Components
{
    public class ParticleCollisionEventForwarder : MonoBehaviour
    {
        
        // Delegate signature matches the method you want to invoke
        // On the parent; args: this GO, the colliding GO
        public Action<GameObject, GameObject> OnCollisionEvent;

        // Called automatically by Unity 
        private void OnParticleCollision(GameObject go)
        {
            // Relative gameObject (this object) and the other object colliding
            OnCollisionEvent(gameObject, go);
        }
        
        private void OnParticleTrigger()
        {
        }
    }
}
