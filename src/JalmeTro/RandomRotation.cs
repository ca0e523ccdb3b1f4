using UnityEngine;

namespace JalmeTro
{
    public class RandomRotation : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // Random.Range with int arguments excludes 3, so each axis gets 0, 90 or 180 degrees.
            transform.localRotation = Quaternion.Euler(Random.Range(0, 3) * 90, Random.Range(0, 3) * 90, Random.Range(0, 3) * 90);
        }
    }
}
