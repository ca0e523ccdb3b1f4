/*
 * A Player-layer object entering the trigger turns physics on for this body, and then this
 * component removes itself so it acts once.
 */
using UnityEngine;

public class PlatformCollision : MonoBehaviour
{
    private Rigidbody _rigidbody;

    private void Start()
    {
        _rigidbody = gameObject.GetComponent<Rigidbody>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            _rigidbody.isKinematic = false;
            Destroy(this);
        }
    }
}
