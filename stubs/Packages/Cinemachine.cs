// Stand-in for Cinemachine's free-look camera rig: two axes, and its own transform turned to the
// X axis' heading each frame, as the live camera follows it. Nothing is rendered.
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState
    {
        public float Value;
    }

    public class CinemachineFreeLook : MonoBehaviour
    {
        public AxisState m_XAxis;
        public AxisState m_YAxis;

        private void LateUpdate()
        {
            transform.rotation = Quaternion.Euler(0f, m_XAxis.Value, 0f);
        }
    }
}
